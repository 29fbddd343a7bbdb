using UnityEngine.Networking;

public partial class WhiteNoiseNetworkLogicBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Serialize network state for this object.
    /// </summary>
    /// <param name="writer">The network writer</param>
    /// <param name="forceAll">Whether to force full serialization</param>
    /// <returns>true if data was written</returns>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // Returns false, so UNET treats this object as having sent nothing and writes no state for
        // it. The writer is left untouched even when forceAll requests a full snapshot.
        return default(bool);
    }

    /// <summary>
    /// Deserialize network state for this object.
    /// </summary>
    /// <param name="reader">The network reader</param>
    /// <param name="initialState">Whether this is the initial state</param>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }
}
