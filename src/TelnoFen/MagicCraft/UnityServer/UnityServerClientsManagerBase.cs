/*
 * A singleton with no members beyond a public empty constructor.
 */
using Interlace.Amf;
using UnityEngine;

namespace TelnoFen.MagicCraft.UnityServer
{
    public class UnityServerClientsManagerBase : Singleton
    {
        public UnityServerClientsManagerBase()
        {
        }
    }
}
