/*
 * Waits frame by frame until Unity's splash screen has finished. It then loads the Managers scene
 * by name after timeToLoadFirstScene seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class ReviewScreenBehaviour : MonoBehaviour
{
	public float timeToLoadFirstScene = 3f;

	public IEnumerator Start()
	{
		while (!SplashScreen.isFinished)
		{
			yield return null;
		}
		Invoke("LoadFirstGameScene", timeToLoadFirstScene);
	}

	public void LoadFirstGameScene()
	{
		Debug.Log("Loading managers");
		SceneManager.LoadScene("Managers");
	}
}
