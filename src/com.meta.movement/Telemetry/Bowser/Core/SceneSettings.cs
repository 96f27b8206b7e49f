using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Bowser.Core
{
	/// <summary>
	/// template for how scene settings for a project should look, scriptable file should be placed in the root Resources folder of your project with unique
	/// filename
	/// </summary>
	[CreateAssetMenu(menuName = "Bowser/SceneSettings")]
	public class SceneSettings : ScriptableObject
	{
		[Serializable]
		public struct SceneData
		{
			[SerializeField]
			private string path;
			public string Path => path;
			/// <summary>
			/// Strips the folder and extension, so "Assets/Scenes/Main.unity" gives "Main".
			/// </summary>
			public string Name => System.IO.Path.GetFileNameWithoutExtension(path);
			public bool isBuildSettingScene;
			/// <summary>
			/// Only read when isBuildSettingScene is set. Otherwise the scene loads by Name.
			/// </summary>
			public int buildSettingSceneIndex;
		}

		// the main game state that gets loaded, it can additively load the specialized gamestates
		public SceneData integration;
		public SceneData entrypoint;
		public SceneData mainGameState;
	}

	public static class SceneDataExtensions
	{
		/// <summary>
		/// All four loaders choose the same way: the build index when isBuildSettingScene is set,
		/// the file name otherwise. Single mode closes every loaded scene first.
		/// </summary>
		public static void LoadScene(this SceneSettings.SceneData sceneData, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
		{
			if(sceneData.isBuildSettingScene)
			{
				SceneManager.LoadScene(sceneData.buildSettingSceneIndex, loadSceneMode);
			}
			else
			{
				SceneManager.LoadScene(sceneData.Name, loadSceneMode);
			}
		}

		public static void LoadScene(this SceneSettings.SceneData sceneData, LoadSceneParameters loadSceneParameters)
		{
			if(sceneData.isBuildSettingScene)
			{
				SceneManager.LoadScene(sceneData.buildSettingSceneIndex, loadSceneParameters);
			}
			else
			{
				SceneManager.LoadScene(sceneData.Name, loadSceneParameters);
			}
		}

		/// <summary>
		/// Returns the AsyncOperation so callers can track loading progress.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(this SceneSettings.SceneData sceneData, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
		{
			if(sceneData.isBuildSettingScene)
			{
				return SceneManager.LoadSceneAsync(sceneData.buildSettingSceneIndex, loadSceneMode);
			}
			else
			{
				return SceneManager.LoadSceneAsync(sceneData.Name, loadSceneMode);
			}
		}

		public static AsyncOperation LoadSceneAsync(this SceneSettings.SceneData sceneData, LoadSceneParameters loadSceneParameters)
		{
			if(sceneData.isBuildSettingScene)
			{
				return SceneManager.LoadSceneAsync(sceneData.buildSettingSceneIndex, loadSceneParameters);
			}
			else
			{
				return SceneManager.LoadSceneAsync(sceneData.Name, loadSceneParameters);
			}
		}
	}
}
