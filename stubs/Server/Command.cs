// Stand-in for the game's backend (deploy/auth/realm servers): one HTTP command, its request and its reply.
using System;
using Interlace.Amf;
using TelnoFen;
using TelnoFen.MagicCraft;

namespace BackendStandIn
{
    /// <summary>Marks a static method <c>void Name(Command c)</c> that answers the HTTP command of this name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public readonly string Name;
        public CommandAttribute(string name) { Name = name; }
    }

    /// <summary>Thrown by a handler to answer with this status and error text.</summary>
    public class CommandException : Exception
    {
        public readonly int Status;
        public CommandException(int status, string error) : base(error) { Status = status; }
    }

    /// <summary>
    /// What a handler gets: the decoded request (cmd, the session's fields, ts, sig, the command's
    /// own fields), the backend and its state. Handlers fill Reply; a reply without status gets
    /// status 0 (success).
    /// </summary>
    public class Command
    {
        public readonly Backend Backend;
        public readonly AmfObject Request;
        public readonly AmfObject Reply = new AmfObject();

        public Command(Backend backend, AmfObject request)
        {
            Backend = backend;
            Request = request;
        }

        public ServerState State => Backend.State;

        public object this[string key]
        {
            get => Reply.Properties.TryGetValue(key, out object value) ? value : null;
            set => Reply.Properties[key] = value;
        }

        /// <summary>The request field as T (numbers and strings convert), or default when absent.</summary>
        public T Get<T>(string key)
        {
            AmfHelper.TryGet(Request, key, out T value);
            return value;
        }

        public void Fail(int status, string error)
        {
            Reply.Properties[AuthServerKeys.STATUS] = status;
            Reply.Properties[AuthServerKeys.ERROR] = error;
        }
    }
}
