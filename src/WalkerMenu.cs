/*
 * Draws the "Walker" panel of a RapidGUI table, from which a maze walker is driven either by hand,
 * through buttons that send quest actions, or by stepping and running a Lua script. The static
 * constructor builds the table and its string parameters, then wires Rx subscriptions that only
 * raise dirty flags. PostGenerateGuiItems, hooked into the table, reads those flags: the manual
 * panel reloads the action and object lists lazily and keeps the selections within them. The
 * script panel calls Quest.Step once per pass while running, and stops when a step fails.
 */
using System;
using System.Linq;
using RapidGUI;
using Sc;
using UniRx;
using UnityEngine;

namespace MazeWalker {

	public static class WalkerMenu {

		public enum OperationMode {
			Manual,
			Script,
		}

		static LogWriter i_log;

		static xTable    i_xt;
		public static xTable xt => i_xt;

		static OperationMode i_mode = OperationMode.Manual;
		static            string[] i_actions = new string[] {};
		static xString                 i_action;
		static            string[] i_objects = new string[] {};
		static xString                 i_object;
		static            string[] i_useitem_objects = new string[] {};
		static xString                 i_useitem_object;
		static xBool                   i_is_script_running = xBool.Create( "" );

		/// <summary>
		/// Raised by the phase subscription and cleared only in GUI_Manual, so a change seen while
		/// in Script mode stays pending until the manual panel is next drawn.
		/// </summary>
		static bool i_be_update_actions;
		static bool i_be_update_objects;

		static WalkerMenu() {

			i_log = LogWriter.Create( null, "WalkerMenu" );

			// @table

			i_xt = xTable.Create( "Walker", null );
			i_xt.is_sorted  = false;
			i_xt.rgui.style = "folder";
			// All the panel's controls are laid out from this callback; nothing else in the class
			// draws them.
			i_xt.rgui.postGenerateGuiItems = PostGenerateGuiItems;
			i_xt.rgui.folder.Open();

			// @param

			i_action        = xString.Create( "action" );
			i_object        = xString.Create( "object" );
			i_useitem_object = xString.Create( "useitem_object" );

			// Built-in Event

			InitEvents();

		}
	#region Event

		static void InitEvents() {

			// update actions

			Phase.rx
				.DistinctUntilChanged()
				.Where( _=>Phase.is_round_input )
				.Subscribe( _=>{
					i_be_update_actions = true;
				});

			// update objects

			i_action.rx
				.DistinctUntilChanged()
				.Subscribe( _=>{
					i_be_update_objects = true;
				});

		}

		static void PostGenerateGuiItems() {

			// Leaving play always stops a running script, in either mode, so it does not resume by
			// itself on the next play.
			if( Phase.is_inplay == false ) {
				i_is_script_running.Off();
			}

			// Falls back to Manual when no walker script is active, because the mode field below
			// is then disabled and could not be switched back.
			if( i_mode == OperationMode.Script && !LuaScript.Walker.is_active ) {
				i_mode = OperationMode.Manual;
			}

			// Outside round input every control is still drawn but greyed out, so the layout stays
			// the same between phases.
			using( new RGUI.EnabledScope( Phase.is_round_input )) {

				// mode
				using( new RGUI.EnabledScope( Phase.is_round_input && LuaScript.Walker.is_active )) {
					GUI_Mode();
				}
				GUILayout.Space( 20 );

				// param
				switch( i_mode ) {
				case OperationMode.Manual: GUI_Manual(); break;
				case OperationMode.Script: GUI_Script(); break;
				}

			}
			GUILayout.Space( 20 );

		}

		static void GUI_Mode() {

			// mode
			i_mode = RGUI.Field( i_mode, "Mode" );

		}

		static void GUI_Manual() {

			// update actions & objects
			if( i_be_update_actions ) {
				// A fresh action list may drop the current action, so the object list is marked
				// for reload in the same pass.
				i_actions = Quest.GetActions();

				i_useitem_objects = Quest.GetObjects( "UseItem" );
				if( i_useitem_objects == null || i_useitem_objects.Length < 1 ) {
					i_useitem_object.val = "";
				}

				i_be_update_actions = false;
				i_be_update_objects = true;
			}
			if( i_be_update_objects ) {
				i_objects = Quest.GetObjects( i_action.val );
				if( i_objects == null || i_objects.Length < 1 ) {
					i_object.val = "";
				}

				i_be_update_objects = false;
			}

			// move
			GUILayout.Label( "Move" );
			using( new RGUI.IndentScope( 32 )) {
				using( new GUILayout.HorizontalScope()) {
					using( new RGUI.EnabledScope( IsExistAction( "TurnLeft" ))) {
						if( GUILayout.Button( "Turn\nLeft" )) {
							Quest.SendAction( "TurnLeft" );
						}
					}
					using( new RGUI.EnabledScope( IsExistAction( "MoveForward" ))) {
						if( GUILayout.Button( "Move\nForward" )) {
							Quest.SendAction( "MoveForward" );
						}
					}
					using( new RGUI.EnabledScope( IsExistAction( "TurnRight" ))) {
						if( GUILayout.Button( "Turn\nRight" )) {
							Quest.SendAction( "TurnRight" );
						}
					}
				}

				// The top row is always drawn, even when disabled, while this row appears only if
				// at least one lateral or backward move exists.
				if( IsExistAction( "MoveLeft" ) || IsExistAction( "MoveBackward" ) || IsExistAction( "MoveRight" )) {
					using( new GUILayout.HorizontalScope()) {
						using( new RGUI.EnabledScope( IsExistAction( "MoveLeft" ))) {
							if( GUILayout.Button( "Move\nLeft" )) {
								Quest.SendAction( "MoveLeft" );
							}
						}
						using( new RGUI.EnabledScope( IsExistAction( "MoveBackward" ))) {
							if( GUILayout.Button( "Move\nBackward" )) {
								Quest.SendAction( "MoveBackward" );
							}
						}
						using( new RGUI.EnabledScope( IsExistAction( "MoveRight" ))) {
							if( GUILayout.Button( "Move\nRight" )) {
								Quest.SendAction( "MoveRight" );
							}
						}
					}
				}
			}

			// pickup
			using( new RGUI.EnabledScope( IsExistAction( "Pickup" ))) {
				GUILayout.Label( "Pickup" );
				using( new RGUI.IndentScope( 32 )) {
					if( GUILayout.Button( "Pickup" )) {
						Quest.SendAction( "Pickup" );
					}
				}
			}

			// useitem
			using( new RGUI.EnabledScope( IsExistAction( "UseItem" ))) {
				GUILayout.Label( "UseItem" );
				using( new RGUI.IndentScope( 32 ))
				using( new GUILayout.HorizontalScope()) {
					// A selection missing from the new list is cleared before the popup, e.g. the
					// list changes to {"Key"} while "Torch" was chosen, so the choice becomes "".
					if( i_useitem_objects.ToList().Contains( i_useitem_object.val ) == false ) {
						i_useitem_object.val = "";
					}
					i_useitem_object.val = RGUI.SelectionPopup( i_useitem_object.val, i_useitem_objects );

					using( new RGUI.EnabledScope( IsExistAction( "UseItem" )
						&& i_useitem_object.val != null
						&& i_useitem_object.val.Length > 0
					)) {
						if( GUILayout.Button( $"UseItem {i_useitem_object.val}" )) {
							Quest.SendAction( "UseItem", i_useitem_object.val );
						}
					}
				}
			}

			// etc..
			GUILayout.Label( "Other" );
			using( new RGUI.IndentScope( 32 )) {

				// Objects depend on the chosen action, so an action that has vanished clears both
				// selections, while a vanished object clears only itself.
				if( i_actions.ToList().Contains( i_action.val ) == false ) {
					i_action.val = "";
					i_object.val = "";
				}
				if( i_objects.ToList().Contains( i_object.val ) == false ) {
					i_object.val = "";
				}

				using( new GUILayout.HorizontalScope()) {
					GUILayout.Label( "Action" );
					i_action.val = RGUI.SelectionPopup( i_action.val, i_actions );
				}
				using( new GUILayout.HorizontalScope()) {
					GUILayout.Label( "Object" );
					i_object.val = RGUI.SelectionPopup( i_object.val, i_objects );
				}

				// Only a non-empty action is needed here; an empty object is sent as is.
				using( new RGUI.EnabledScope( Phase.is_round_input
					&& i_action.val != null && i_action.val.Length > 0
				)) {
					if( GUILayout.Button( $"{i_action.val} {i_object.val}" )) {
						Quest.SendAction( i_action.val, i_object.val );
					}
				}

			}

		}

		static void GUI_Script() {

			// Gathers a manual Step click and the running state, so each pass makes at most one
			// Quest.Step call.
			bool do_step = false;

			using( new GUILayout.HorizontalScope()) {
				using( new RGUI.EnabledScope( Phase.is_round_input && i_is_script_running.is_off )) {
					if( GUILayout.Button( "Step\n❯" )) {
						do_step = true;
					}
					if( GUILayout.Button( "Run\n▶" )) {
						i_is_script_running.On();
					}
				}
				using( new RGUI.EnabledScope( i_is_script_running.is_on )) {
					if( GUILayout.Button( "Stop\n■" )) {
						i_is_script_running.Off();
					}
				}
			}

			// While running, one step is taken on every pass in which round input is open, and
			// none while it is closed.
			if( Phase.is_round_input && i_is_script_running.is_on ) {
				do_step = true;
			}

			// A false result from Quest.Step ends the run, whether it came from Run or from a
			// single Step.
			if( do_step && !Quest.Step()) {
				i_is_script_running.Off();
			}

		}

	#endregion

	#region Actions & Objects

		/// <summary>
		/// Returns false outside round input. Otherwise it searches a freshly fetched
		/// Quest.GetActions() list rather than the cached i_actions, so it stays valid even while
		/// the dirty flags are pending.
		/// </summary>
		static bool IsExistAction( string _act ) {
			if( !Phase.is_round_input ) {
				return false;
			}

			var    acts = Quest.GetActions();

			for( int i=0; i<acts.Length; i++ ) {
				if( acts[i] == _act ) {
					return true;
				}
			}

			return false;
		}

	#endregion

	}

}
