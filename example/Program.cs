// The host's part: a game that carries the plug-in and profiles itself through WELVANOEngine.
using System;
using UnityEngine;
using RENVIRA;

var game = new GameObject("Game");
game.AddComponent<GUIWrapper>();
game.AddComponent<Game>();
Application.Run(Console.In);

class Game : MonoBehaviour
{
	public int score;
	string levelScore = "";

	void Update()
	{
		WELVANOEngine.PushSample("Game.Update");
		score++;
		WELVANOEngine.LogValue("score", score);
		WELVANOEngine.LogValue(levelScore, score); // unnamed, so not recorded, until a level loads
		WELVANOEngine.LogValue("frameTime", Time.deltaTime);
		WELVANOEngine.LogValue("evenFrame", score % 2 == 0);
		WELVANOEngine.LogValue("position", new Vector3(score, 1, 2));
		WELVANOEngine.PopSample();
	}

	void OnLevelWasLoaded(int level)
	{
		Debug.Log("Level " + level + " loaded");
		levelScore = "level" + level + "Score";
		WELVANOEngine.Register(typeof(Time), "deltaTime", 1);
		WELVANOEngine.Register(this, "game", "score", 1);
	}
}
