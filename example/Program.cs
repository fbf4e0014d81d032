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

	void Update()
	{
		WELVANOEngine.PushSample("Game.Update");
		score++;
		WELVANOEngine.LogValue("score", score);
		WELVANOEngine.LogValue("frameTime", Time.deltaTime);
		WELVANOEngine.LogValue("evenFrame", score % 2 == 0);
		WELVANOEngine.LogValue("position", new Vector3(score, 1, 2));
		WELVANOEngine.PopSample();
	}

	void OnLevelWasLoaded(int level)
	{
		Debug.Log("Level " + level + " loaded");
		WELVANOEngine.Register(typeof(Time), "deltaTime", 1);
		WELVANOEngine.Register(this, "game", "score", 1);
	}
}
