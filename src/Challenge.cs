/*
 * Runs the challenge stage menu. Buttons whose object names are stage numbers are unlocked up to
 * one past the saved progress. A pick stores the mode, stage number and stage roster in Global,
 * then loads the game.
 */
using UnityEngine;
using UnityEngine.UI;

public class Challenge : MonoBehaviour
{
	public StageData[] stages;
	public GameObject btnsRoot;
	public Toggle editToggle;

	void Start()
	{
		Global.instance.PlayBgm(BGM.Expe, true);

		// Example: a saved "stage" of 3 unlocks buttons 1 to 4. int.Parse throws if a button's
		// name is not a number.
		int stageNo = PlayerPrefs.GetInt("stage", 0) + 1;
		Button[] btns = btnsRoot.GetComponentsInChildren<Button>();
		foreach (Button btn in btns)
		{
			btn.interactable = (int.Parse(btn.gameObject.name) <= stageNo);
		}
	}

	public void StartStage(int stageNo)
	{
		// Even stages are attacks and odd stages are defences. stages is indexed from zero, so
		// stage n reads stages[n - 1].
		if (stageNo % 2 == 0)
		{
			StartOffence(stageNo);
		}
		else
		{
			StartDefence(stageNo);
		}
	}

	void StartOffence(int stageNo)
	{
		Global g = Global.instance;
		StageData stage = stages[stageNo - 1];

		g.playMode = Global.PlayMode.ChallOffence;
		g.stageNo = stageNo;

		g.defenders = stage.defenders;
		GameLoader.LoadGame();
	}

	void StartDefence(int stageNo)
	{
		Global g = Global.instance;
		StageData stage = stages[stageNo - 1];

		g.playMode = Global.PlayMode.ChallDeffence;
		g.stageNo = stageNo;

		g.invaders = stage.invaders;
		GameLoader.LoadGame();
	}

	public void Exit()
	{
		Global.instance.Back();
	}
}
