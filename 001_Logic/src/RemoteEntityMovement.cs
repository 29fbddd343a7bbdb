/*
 * Movement for an entity controlled elsewhere: every action query (flashlight, sprint, cancel,
 * lightstick, items, shout, interact, teleport, monster power, compass) reports false. IsRunning
 * reflects only what SetRunning last stored. The camera comes from the MilkFirstPersonCamera
 * fetched in Awake.
 */
using UnityEngine;

public class RemoteEntityMovement : EntityMovement, ICameraMovement
{
	public Camera Camera => this.fpCam.Camera;

	public override bool IsRemote => true;
	
	public override bool IsLocal => false;

	public override bool FlashlightSwitch => false;
	
	public override bool Sprint => false;
	
	public override bool Cancel => false;

	public override bool Lightstick(out bool dropInPlace) {
		dropInPlace = false;
		return false;
	}
	public override bool ConsumibleItem => false;
	public override bool DropConsumibleItem => false;
	
	public override bool Shout => false;
	
	public override bool IsRunning => this.isRunning;

	/// <summary>
	/// Running is set from outside rather than derived from input; IsRunning is false until the
	/// first call.
	/// </summary>
	public void SetRunning(bool value) {
		this.isRunning = value;
	}

	private bool isRunning;

	public override bool Interact => false;

	public override bool Teleport => false;

	public override bool MonsterPower(out MonsterPowerIndices powerIndex) {
		powerIndex = MonsterPowerIndices.One;
		return false;
	}

	public override bool Compass => false;

	protected override void Awake() {
		base.Awake();
		this.fpCam = base.GetComponent<MilkFirstPersonCamera>();
	}

	protected MilkFirstPersonCamera fpCam;
}
