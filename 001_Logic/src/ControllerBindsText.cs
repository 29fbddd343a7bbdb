/*
 * Turns the current player's input bindings into display strings and swaps them in for {Action...}
 * placeholders in text. Refresh walks every input action on the main player's controller, or on
 * the default controller when there is no main player. For each action it picks gamepad, mouse or
 * keyboard binds and caches one placeholder/text pair, built by GetInputText from the first bind
 * only. The Get overloads rebuild that cache lazily when the main player or the gamepad-input flag
 * has changed since the last build, or after Reset has cleared it. Results contain curly-brace
 * icon tokens and bracketed color tags.
 */
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using System.Collections.Generic;
using UnityEngine;

public static class ControllerBindsText {

	/// <summary>
	/// Cached (placeholder, display text) pairs in action order. Null means the cache has not been
	/// built yet, and NeedRefresh treats that as stale.
	/// </summary>
	static List<KeyValuePair<string, string>> bindTexts = null;
	/// <summary>
	/// The main player index and gamepad flag the cache was last built with. NeedRefresh compares
	/// against these to detect changes.
	/// </summary>
	static PlayerIndex? lastPlayer;
	static bool lastGamepadInput;


	/// <summary>
	/// Maps a KeyCode value to text. -1 means unbound and gives an empty string, common keys become
	/// {Key_...} icon tokens, and any other key falls back to its enum name inside a color tag.
	/// </summary>
	static string GetCodeText( long code ) {
		if ( code == -1 ) {
			return string.Empty;
		}
		KeyCode key = ( KeyCode )code;

		// Letters keep their enum name, so KeyCode.Q gives {Key_Q}.
		if ( key >= KeyCode.A && key <= KeyCode.Z ) {
			return "{Key_" + key.ToString( ) + "}";
		} else if ( key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9 ) {
			// Digits use the digit character rather than the enum name. For example, Alpha7 gives
			// '0' + 7 = '7', so the result is {Key_7}.
			return "{Key_" + ( char )( '0' + ( key - KeyCode.Alpha0 ) ) + "}";
		}

		switch ( ( KeyCode )code ) {
		case KeyCode.RightShift:
		case KeyCode.LeftShift:
		case KeyCode.RightAlt:
		case KeyCode.LeftAlt:

		case KeyCode.Insert:
		case KeyCode.Home:
		case KeyCode.End:

		case KeyCode.Backspace:
		case KeyCode.Tab:
		case KeyCode.Escape:
		case KeyCode.Space:
		case KeyCode.Delete:
			return "{Key_" + key.ToString( ) + "}";

		case KeyCode.PageDown:
			return "{Key_PgDown}";
		case KeyCode.PageUp:
			return "{Key_PgUp}";

		case KeyCode.LeftControl:
			return "{Key_LeftCtrl}";
		case KeyCode.RightControl:
			return "{Key_RightCtrl}";
		case KeyCode.Return:
			return "{Key_Enter}";

		default:
			// Keys without an icon token show their enum name as colored text, so F1 becomes
			// [ffdc7f]F1[-].
			return "[ffdc7f]" + ( ( KeyCode )code ).ToString( ) + "[-]";
		}
	}

	/// <summary>
	/// Gamepad buttons become {Gamepad_Button&lt;name&gt;} using the Buttons enum name; -1 means
	/// unbound and gives an empty string.
	/// </summary>
	static string GetControllerButtonText( long button ) {
		if ( button == -1 ) {
			return string.Empty;
		}
		return "{Gamepad_Button" + ( ( Buttons )button ).ToString( ) + "}";
	}

	static string GetMouseButtonText( long button ) {
		if ( button == -1 ) {
			return string.Empty;
		}
		// Button indices are zero-based. 0 to 2 become {Mouse_Button1} to {Mouse_Button3}, and
		// higher buttons fall back to the plain one-based number, so 4 gives "5".
		if ( button < 3 ) {
			return "{Mouse_Button" + ( button + 1 ) + "}";
		} else {
			return ( button + 1 ).ToString( );
		}
	}

	/// <summary>
	/// Builds the display text for one action on one kind of controller, using only the first bind
	/// in its list. With no binds, or a controller kind not handled here, the result is empty.
	/// Keyboard branches on the bind list's Type, while gamepad and mouse branch on the bind's own
	/// InputCodeType.
	/// </summary>
	public static string GetInputText( GameControllerBinds gameControllerInputCode, Controller controller ) {
		List<GameControllerBind> controllerBinds = gameControllerInputCode.GetBindList( controller );

		string code = string.Empty;

		if ( controllerBinds != null && controllerBinds.Count > 0 ) {
			GameControllerBind controllerBind = controllerBinds[0];
			switch ( controller ) {
			case Controller.Keyboard:

				switch ( gameControllerInputCode.Type ) {
				case InputType.Axis:
					code = GetCodeText( controllerBind.IdDown ) + ", " + GetCodeText( controllerBind.IdUp );
					break;
				case InputType.StickAxis:
					// The two common four-key layouts collapse into a single icon token. Any other
					// mapping lists the up, down, left and right keys, separated by commas.
					if ( controllerBind.IdUp == ( long )KeyCode.UpArrow &&
						controllerBind.IdDown == ( long )KeyCode.DownArrow &&
						controllerBind.IdLeft == ( long )KeyCode.LeftArrow &&
						controllerBind.IdRight == ( long )KeyCode.RightArrow ) {
						code = "{Key_Arrows}";
					} else if ( controllerBind.IdUp == ( long )KeyCode.W &&
						controllerBind.IdDown == ( long )KeyCode.S &&
						controllerBind.IdLeft == ( long )KeyCode.A &&
						controllerBind.IdRight == ( long )KeyCode.D ) {
						code = "{Key_WSAD}";
					} else {
						code = GetCodeText( controllerBind.IdUp ) + ", " + GetCodeText( controllerBind.IdDown ) + ", " + GetCodeText( controllerBind.IdLeft ) + ", " + GetCodeText( controllerBind.IdRight );
					}
					break;

				default:
					code = GetCodeText( controllerBind.Id );
					break;
				}

				break;

			case Controller.XBox360:
				switch ( controllerBind.InputCodeType ) {
				case GameControllerBind.InputCodeTypes.StickAxis:
					// For stick axes, IdDown selects the stick (0 is left) and IdUp selects the
					// axis (0 is horizontal). So IdDown 1 with IdUp 0 reads as the right-stick
					// icon followed by the localized horizontal label.
					if ( controllerBind.IdDown == 0 ) {
						code = "{Gamepad_StickLeft} ";
					} else {
						code = "{Gamepad_StickRight} ";
					}
					if ( controllerBind.IdUp == 0 ) {
						code += Localization.Get( "INPUT_AXIS_HORIZONTAL" );
					} else {
						code += Localization.Get( "INPUT_AXIS_VERTICAL" );
					}
					break;

				case GameControllerBind.InputCodeTypes.Stick:
					if ( controllerBind.Id == 0 ) {
						code = "{Gamepad_StickLeft}";
					} else {
						code = "{Gamepad_StickRight}";
					}
					break;

				case GameControllerBind.InputCodeTypes.ButtonAxis:
					code = GetControllerButtonText( controllerBind.IdDown ) + ", " + GetControllerButtonText( controllerBind.IdUp );
					break;

				case GameControllerBind.InputCodeTypes.Trigger:
				case GameControllerBind.InputCodeTypes.TriggerAction:
					if ( controllerBind.Id == 0 ) {
						code = "{Gamepad_TriggerLeft}";
					} else {
						code = "{Gamepad_TriggerRight}";
					}
					break;

				case GameControllerBind.InputCodeTypes.StickDirection:
				case GameControllerBind.InputCodeTypes.StickDirectionAction:
					if ( controllerBind.IdDown == 0 ) {
						code = "{Gamepad_StickLeft} ";
					} else {
						code = "{Gamepad_StickRight} ";
					}

					// Here IdUp holds a StickDirection, shown as a colored signed axis such as Y+
					// for Up. An unknown value leaves only the stick token.
					switch ( ( StickDirection )controllerBind.IdUp ) {
					case StickDirection.Up:
						code += "[ffdc7f]Y+[-]";
						break;
					case StickDirection.Down:
						code += "[ffdc7f]Y-[-]";
						break;
					case StickDirection.Left:
						code += "[ffdc7f]X-[-]";
						break;
					case StickDirection.Right:
						code += "[ffdc7f]X+[-]";
						break;
					}
					break;

				case GameControllerBind.InputCodeTypes.Button:
				case GameControllerBind.InputCodeTypes.ButtonAction:
					code = GetControllerButtonText( controllerBind.Id );
					break;

				case GameControllerBind.InputCodeTypes.ButtonBoth:
					code = GetControllerButtonText( controllerBind.IdUp ) + ", " +
						GetControllerButtonText( controllerBind.IdDown ) + ", " +
						GetControllerButtonText( controllerBind.IdLeft ) + ", " +
						GetControllerButtonText( controllerBind.IdRight );
					break;

				default:
					code = "???";
					break;
				}

				break;

			case Controller.Mouse:
				switch ( controllerBind.InputCodeType ) {
				case GameControllerBind.InputCodeTypes.StickDirection:
				case GameControllerBind.InputCodeTypes.StickDirectionAction:
					// On the mouse a stick direction means the wheel: a positive Id reads as wheel
					// up, and zero or negative as wheel down.
					code = "[ffdc7f]" + Localization.Get( controllerBind.Id > 0 ? "INPUT_MOUSE_WHEEL_UP" : "INPUT_MOUSE_WHEEL_DOWN" ) + "[-]";
					break;

				default:
					// Uses the same zero-based numbering as GetMouseButtonText, but higher buttons
					// get a localized label. For example, Id 4 gives the mouse-button label
					// followed by 5.
					if ( controllerBind.Id <= 2 ) {
						code = "{Mouse_Button" + ( controllerBind.Id + 1 ) + "}";
					} else {
						code = "[ffdc7f]" + Localization.Get( "INPUT_MOUSE_BUTTON" ) + " " + ( controllerBind.Id + 1 ) + "[-]";
					}
					break;

				case GameControllerBind.InputCodeTypes.Stick:
				case GameControllerBind.InputCodeTypes.ButtonBoth:
					code = GetMouseButtonText( controllerBind.IdUp ) + ", " +
						GetMouseButtonText( controllerBind.IdDown ) + ", " +
						GetMouseButtonText( controllerBind.IdLeft ) + ", " +
						GetMouseButtonText( controllerBind.IdRight );
					break;
					
				case GameControllerBind.InputCodeTypes.StickAxis:
				case GameControllerBind.InputCodeTypes.ButtonAxis:
					code = GetMouseButtonText( controllerBind.IdUp ) + ", " +
						GetMouseButtonText( controllerBind.IdDown ) + ", " +
						GetMouseButtonText( controllerBind.IdLeft ) + ", " +
						GetMouseButtonText( controllerBind.IdRight );
					break;
				}

				break;
			}
		}

		return code;
	}

	/// <summary>
	/// Drops the cache so the next Get call rebuilds it.
	/// </summary>
	public static void Reset( ) {
		bindTexts = null;
	}

	/// <summary>
	/// True when the cache was never built, or was built for a different main player or input mode.
	/// </summary>
	static bool NeedRefresh {
		get {
			return bindTexts == null || lastPlayer != GameManager.MainPlayerIndex || GameInit.Instance.GamepadInput != lastGamepadInput;
		}
	}

	/// <summary>
	/// Rebuilds the cache from scratch and records which player and input mode it reflects. Get
	/// calls this automatically, so a direct call is only needed to force a rebuild.
	/// </summary>
	public static void Refresh( ) {
		bindTexts = new List<KeyValuePair<string, string>>( );

		PlayerIndex? mainIndex = GameManager.MainPlayerIndex;
		bool isLocal = false;
		// Without a main player, the default controller is read instead of a per-player one.
		if ( mainIndex == null || !mainIndex.HasValue ) {
			isLocal = true;
		}
		ISignedInGamer gamer = isLocal ? null : PlatformInterface.Instance.GetGamer(mainIndex.Value);
		bool XBox360Input = GameInit.Instance.GamepadInput;

		GameController gameController = isLocal ? GameControllerManager.Instance.GetDefaultController( ) : 
			GameControllerManager.Instance.GetPlayerController( mainIndex.Value );

		// Walks actions from Move up to the Count sentinel and skips any action that has no binds,
		// so the list holds one entry per bound action.
		for ( CharacterInput.InputActions action = CharacterInput.InputActions.Move; action < CharacterInput.InputActions.Count; action++ ) {
			GameControllerBinds list = gameController.GetBinds( ( int )action );
			if ( list == null ) {
				continue;
			}
			List<GameControllerBind> valueList = null;
			Controller input = Controller.XBox360;

			// In gamepad mode every action shows its gamepad binds. Otherwise an action with any
			// mouse bind shows the mouse bind, and the rest show keyboard binds.
			if ( !XBox360Input ) {
				valueList = list.GetBindList( Controller.Mouse );
				if ( valueList != null && valueList.Count > 0 ) {
					input = Controller.Mouse;
				} else {
					input = Controller.Keyboard;
				}
			}

			// The placeholder is the action's enum name in braces after "Action", for example
			// {ActionMove}.
			string key = "{Action" + action.ToString( ) + "}";

			bindTexts.Add( new KeyValuePair<string, string>(key, GetInputText( list, input ) ) );
		}

		lastPlayer = mainIndex;
		lastGamepadInput = XBox360Input;
	}

	public static string GetLocalized( string text ) {
		return Get( Localization.Get( text ) );
	}

	/// <summary>
	/// Returns the cached text at position inputAction, or an empty string when the list is shorter
	/// than that.
	/// </summary>
	public static string Get( int inputAction ) {
		if ( NeedRefresh ) {
			Refresh( );
		}
		if ( bindTexts.Count <= inputAction ) {
			return string.Empty;
		}
		return bindTexts[inputAction].Value;
	}

	/// <summary>
	/// Replaces every {Action...} placeholder in text with its cached bind text, rebuilding the
	/// cache first if it is stale. An empty cache returns the text unchanged. For example, if Move
	/// is a keyboard stick axis on W, S, A, D, "Walk {ActionMove}" becomes "Walk {Key_WSAD}".
	/// </summary>
	public static string Get( string text ) {
		if ( NeedRefresh ) {
			Refresh( );
		}
		if ( bindTexts.Count == 0 ) {
			return text;
		}

		int i = 0;

		while ( ( i = text.IndexOf( "{Action", i ) ) != -1 ) {
			foreach ( var item in bindTexts ) {
				// Compares the key's full length at position i, closing brace included, so a
				// placeholder matches only its exact action name. Placeholders with no matching
				// key are left in place.
				if ( string.Compare( text, i, item.Key, 0, item.Key.Length ) == 0 ) {
					text = text.Remove( i, item.Key.Length );
					text = text.Insert( i, item.Value );
					break;
				}
			}
			// Moves one character past the match start so the search advances. The scan then
			// continues through the inserted text, so any placeholder inside it is replaced as
			// well.
			i++;
		}

		return text;
	}
}
