/*
 * Back closes this remap panel by popping it off the panel stack.
 */
using Lorrevia.Input;
using UnityEngine;
using Lorrevia.Input.Controller;
using Config;

public class SettingsInputRemapMenu : MonoBehaviour
{

	public void Back() {
		PanelManager.Instance.Pop (true);
	}
	
	public void Reset(){
	}
}
