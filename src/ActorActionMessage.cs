/*
 * Read samples the mouse and movement axes from Unity's Input, using Jump as the vertical movement
 * axis; Serialize and Deserialize then carry the two vectors.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ActorActionMessage : MessageBase
{
    public bool IsNull
    {
        get; private set;
    }

    public Vector2 direction;
    public Vector3 movement;

    public void Read()
    {
        direction = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        movement = new Vector3(Input.GetAxis("Horizontal"), Input.GetAxis("Jump"), Input.GetAxis("Vertical"));

        // IsNull is true only when all five axes are within float.Epsilon of zero. Serialize does
        // not write it, so a deserialized copy keeps it false.
        IsNull = Mathf.Abs(direction.x) < float.Epsilon && Mathf.Abs(direction.y) < float.Epsilon && Mathf.Abs(movement.x) < float.Epsilon && Mathf.Abs(movement.y) < float.Epsilon && Mathf.Abs(movement.z) < float.Epsilon;
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(direction);
        writer.Write(movement);
    }

    public override void Deserialize(NetworkReader reader)
    {
        direction = reader.ReadVector2();
        movement = reader.ReadVector3();
    }
}
