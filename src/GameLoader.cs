/*
 * Fills Global's unit lists for the current play mode, then loads the Game scene asynchronously.
 * Formation and the defence modes build defenders by matching saved formation ids to the stored
 * units and keeping their offsets. Offence modes build invaders from the squad ids. The tutorial
 * builds fixed single units based on its phase. Ids that match no stored unit are dropped.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class GameLoader
{
	public static void LoadGame()
	{
		Global g = Global.instance;
		if (g.playMode == Global.PlayMode.Formation) {
			g.invaders = null;
			List<UnitDesc> unitList = DataManager.LoadMonBox();
			List <IdPt> ipList = DataManager.LoadFormation();

			List<UnitPt> list = new List<UnitPt>();
			// The output follows formation order, taking the first stored unit with a matching id.
			foreach (IdPt ip in ipList) {
				foreach (UnitDesc ud in unitList) {
					if (ud.id == ip.id) {
						list.Add(new UnitPt(ud, ip.x, ip.y));
						break;
					}
				}
			}
			g.defenders = list.ToArray();
			list = null;
		} else if (g.playMode == Global.PlayMode.Invade || g.playMode == Global.PlayMode.ChallOffence || 
					g.playMode == Global.PlayMode.FbInvade) {
			List<UnitDesc> unitList = DataManager.LoadMonBox();
			List<long> idList = DataManager.LoadSquad();
			List<UnitDesc> list = new List<UnitDesc>();
			// Invaders follow squad order, so their release order in battle comes from the saved
			// squad.
			foreach (long id in idList) {
				foreach (UnitDesc ud in unitList) {
					if (id == ud.id) {
						list.Add(ud);
						break;
					}
				}
			}
			g.invaders = list.ToArray();
		} else if (g.playMode == Global.PlayMode.SimulDefence || g.playMode == Global.PlayMode.ChallDeffence) {
			List<UnitDesc> unitList = DataManager.LoadMonBox();
			List <IdPt> ipList = DataManager.LoadFormation();

			List<UnitPt> list = new List<UnitPt>();
			foreach (IdPt ip in ipList) {
				foreach (UnitDesc ud in unitList) {
					if (ud.id == ip.id) {
						list.Add(new UnitPt(ud, ip.x, ip.y));
						break;
					}
				}
			}
			g.defenders = list.ToArray();
		} else if (g.playMode == Global.PlayMode.Tutorial) {
			Tutorial t = GameObject.FindObjectOfType<Tutorial>();
			// Before the Formation phase one defender faces one invader. After it, only a defender
			// is placed, for editing.
			if (t.phase < Tutorial.Phase.Formation) {
				UnitDesc ud = new UnitDesc();
				ud.unitId = 2;
				g.defenders = new UnitPt[] {new UnitPt(ud, 0, 0)};
				ud = new UnitDesc();
				ud.unitId = 1;
				g.invaders = new UnitDesc[] {ud};
			} else {
				g.invaders = null;
				UnitDesc ud = new UnitDesc();
				ud.id = 1;
				ud.unitId = 1;
				g.defenders = new UnitPt[] {new UnitPt(ud, 0, 0)};
			}
		}
		SceneManager.LoadSceneAsync("Game");
	}
}
