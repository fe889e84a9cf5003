/*
 * Carries one error text, which the client's ERROR handler reads and passes on as an error event.
 */
using UnityEngine.Networking;

public class ErrorMessage : MessageBase
{
    public string errorText;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(errorText);
    }

    public override void Deserialize(NetworkReader reader)
    {
        errorText = reader.ReadString();
    }
}
