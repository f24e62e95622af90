/*
 * Sets up the Info views once at Start, then on every OnGUI pass draws the quest row, the Walker
 * panel and those views. Quest Start is enabled only in the Playable state and Quest Stop only
 * while Phase.is_inplay holds, so a click on either reaches Phase only then.
 */
using System.Linq;
using UnityEngine;
using UniRx;
using RapidGUI;
using Sc;
using MazeWalker.VM;

namespace MazeWalker {
    /// <summary>
    /// Draws the quest row, the Walker panel and the Info views each frame.
    /// </summary>
    public class MenuProc : MonoBehaviour {
        // initialize: the Info views; the rule's view is re-read whenever Playable is reached.
        private void Start() {
            InfoMenu.env_view_list.Add(LuaTableView.Create(WorldVM.SI, "rule"));
            InfoMenu.world_view_list.Add(LuaTableView.Create(WorldVM.SI, "walker"));
            InfoMenu.local_view_list.Add(LuaTableView.Create(LocalVM.SI, "walker"));
            // DistinctUntilChanged lets a run of equal states through once, so the rule table is
            // re-read once each time Playable is entered.
            Phase.rx.DistinctUntilChanged().Where(_ => _ == Phase.State.Playable).Subscribe(_ => InfoMenu.UpdateEnvMenu());
        }

        // draw.
        private void OnGUI() {
            using(new GUILayout.HorizontalScope()) {
                GUILayout.Label("Quest");
                using(new RGUI.EnabledScope(Phase.state == Phase.State.Playable)) {
                    if(GUILayout.Button("Quest Start")) {
                        Phase.QuestStart();
                    }
                }
                using(new RGUI.EnabledScope(Phase.is_inplay)) {
                    if(GUILayout.Button("Quest Stop")) {
                        Phase.QuestStop();
                    }
                }
            }
            WalkerMenu.xt.rgui.DoGUI();
            // The views are drawn after the Walker panel, in the order env, world, local.
            foreach(var view in InfoMenu.env_view_list.Concat(InfoMenu.world_view_list).Concat(InfoMenu.local_view_list)) {
                view.xt.rgui.DoGUI();
            }
        }
    }
}
