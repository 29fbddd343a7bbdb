/*
 * Keeps a byte owner slot synchronized across the network. Server code sets it through OnSetOwner,
 * whose setter marks dirty bit 1. OnSerialize writes either the full value or a dirty mask
 * followed by the value. OnDeserialize reads back the same layout, so the two methods must change
 * together.
 */
using System.Runtime.InteropServices;
using UnityEngine.Networking;

public class MilkNetworkBehaviour : NetworkBehaviour {

    public MilkNetworkBehaviour() {

    }

    //_PlayerOwnerSlot syncronitzed variable, allow us to know who is the real owner of the object
    //(observers are all players)
    [SyncVar]
    private byte ownerSlot;

    public byte OwnerSlot { get { return ownerSlot; } }

    public void OnSetOwner(byte slot) {
        NetworkownerSlot = slot;
    }

	#pragma warning disable 114
	 public byte NetworkownerSlot
	    {
			get { return ownerSlot; }
			// SetSyncVar stores the value and flags bit 1, which OnSerialize checks below.
			[param: In] set { SetSyncVar(value, ref ownerSlot, 1u); }
	    }
	#pragma warning restore 114
	 public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	    {
	        // Full-state writes carry only the value with no mask, matching the initialState
	        // branch of OnDeserialize.
	        if (forceAll)
	        {
				writer.WritePackedUInt32((uint) ownerSlot);
	            return true;
	        }
	        bool wroteDirtyBits = false;
	        if ((base.syncVarDirtyBits & 1u) != 0u)
	        {
	            if (!wroteDirtyBits)
	            {
	                writer.WritePackedUInt32(base.syncVarDirtyBits);
	                wroteDirtyBits = true;
	            }
				writer.WritePackedUInt32((uint) ownerSlot);
	        }
	        // The mask is written even when nothing changed, so the reader can always read it. For
	        // example, a clean object sends a mask of 0 and returns false, while a changed slot 3
	        // sends mask 1, then 3.
	        if (!wroteDirtyBits)
	        {
	            writer.WritePackedUInt32(base.syncVarDirtyBits);
	        }
	        return wroteDirtyBits;
	    }
	 public override void OnDeserialize(NetworkReader reader, bool initialState)
	    {
	        if (initialState)
	        {
				ownerSlot = (byte) reader.ReadPackedUInt32();
	            return;
	        }
	        int dirtyBits = (int) reader.ReadPackedUInt32();
	        if ((dirtyBits & 1) != 0)
	        {
				ownerSlot = (byte) reader.ReadPackedUInt32();
	        }
	    }
 	void UNetVersion()
    {
    }
}
