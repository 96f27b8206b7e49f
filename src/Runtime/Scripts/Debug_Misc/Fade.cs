namespace Bowser
{
	using System;
	using UnityEngine;
	
	/// <summary>
	/// Handles the screen-fade in/out vfx and ignore other requests if one is already in place
	/// </summary>
	public class Fade
	{ 
		/// <summary>
		/// Compared numerically: a request runs if its value is at least the current one, so equal
		/// priorities replace each other.
		/// </summary>
		public enum Priority
		{
			None = 0,
			Startup = 1,
			AlertMessage = 2,
			Teleport = 3,
			ConnectionIssues = 4,
			ChangeScenes = 5,
			/// <summary>
			/// Set through SetPriorityLevel to block every fade below 99 until cleared.
			/// </summary>
			Locked = 99,
		}

		public const float FADE_DURATION = 0.05f;
		public const float FADEOUT_DELAY = 0.03f;

		/// <summary>
		/// Level FadeInOut returns to; above 0 leaves a lasting tint and keeps the plane active.
		/// </summary>
		public float BaseAlphaValue;

		private FadeData fadeData;
		private GameObject fadePlane;
		private Renderer fadePlaneRenderer;
		private Coroutine fadeCoroutine;
		private Action OnFadedIn;
		private MaterialPropertyBlock materialPropertyBlock;
		private Priority currentPriority;

		/// <summary>
		/// Also true with no coroutine while the plane is shown, e.g. after FadeOutImmediately.
		/// </summary>
		public bool IsFading => fadeCoroutine != null || (fadePlane != null && fadePlane.activeSelf);

		public Fade(FadeData fadeData)
		{
			this.fadeData = fadeData;
			// Parented to the main camera, so Camera.main must exist at construction.
			fadePlane = GameObject.Instantiate(fadeData.FadePlanePrefab);
			fadePlaneRenderer = Find.ComponentOnGameObject<Renderer>(this, fadePlane);
			fadePlane.transform.parent = Camera.main.transform;
			fadePlane.transform.localPosition = fadeData.localPosition;
			fadePlane.transform.localRotation = Quaternion.Euler(fadeData.localRotation);
			materialPropertyBlock = new MaterialPropertyBlock();
			fadePlane.SetActive(false);
			BaseAlphaValue = 0;
		}

		/// <summary>
		/// Fades to black and back in
		/// </summary>
		/// <param name="fadePriority">The Fade.Priority to execute the current fade request. If currentPriority has a highter priority, then this request will be ignored</param>
		/// <param name="OnFadedIn">Callback at time: 0=>FADE_DURATION.</param>
		/// <param name="OnComplete">Callback at time: FADE_DURATION=>FADE_DURATION*2.</param>
		public void FadeInOut(Priority fadePriority, Action OnFadedIn = null, Action OnComplete = null, float fadeInDelay =  0, float fadeOutDelay = 0)
		{
			if (NewFadeAllowed(fadePriority))
			{
				StopOngoingFade();
				// Set after StopOngoingFade, which resets the priority to None.
				currentPriority = fadePriority;
				this.OnFadedIn = OnFadedIn;
				fadeCoroutine = fadeData.StartCoroutine(FadeInOut(OnComplete, fadeInDelay, fadeOutDelay));
			}
		}

		/// <summary>
		/// Fades-In screen starting from value 1 (all black)
		/// </summary>
		/// <param name="fadePriority">The Fade.Priority to execute the current fade request. If currentPriority has a highter priority, then this request will be ignored</param>
		/// <param name="OnFadedIn">Callback.</param>
		/// <param name="time">How long the fade-in should last in seconds.</param>
		/// <param name="delay">Delay in seconds before the fade-in begins.</param>
		public void FadeIn(Priority fadePriority, Action OnFadedIn = null, float time = 2f, float delay = 0f)
		{
			if (NewFadeAllowed(fadePriority))
			{
				StopOngoingFade();
				currentPriority = fadePriority;
				// Starts from the current alpha so an interrupted fade continues without a jump.
				fadeCoroutine = fadeData.StartCoroutine(FadeFromToRoutine(GetFadePlaneAlpha(), 0f, time, OnFadedIn, true, delay));
			}
		}

		/// <summary>
		/// Fades-Out making screen completely black
		/// </summary>
		/// <param name="fadePriority">The Fade.Priority to execute the current fade request. If currentPriority has a highter priority, then this request will be ignored</param>
		/// <param name="OnFadedOut">Callback.</param>
		/// <param name="toFadeValue">How much to fade the screen out.</param>
		/// <param name="time">How long the fade-in should last in seconds.</param>
		/// <param name="delay">Delay in seconds before the fade-out begins.</param>
		public void FadeOut(Priority fadePriority, Action OnFadedOut = null, float toFadeValue = 1, float time = 1f, float delay = 0f)
		{
			if (NewFadeAllowed(fadePriority))
			{
				StopOngoingFade();
				currentPriority = fadePriority;
				fadeCoroutine = fadeData.StartCoroutine(FadeFromToRoutine(GetFadePlaneAlpha(), toFadeValue, time, OnFadedOut, false, delay));
			}
		}

		/// <summary>
		/// Fades-Out making screen completely black without fade
		/// </summary>
		/// <param name="fadePriority">The Fade.Priority to execute the current fade request. If currentPriority has a highter priority, then this request will be ignored</param>
		public void FadeOutImmediately(Priority fadePriority)
		{
			if (NewFadeAllowed(fadePriority))
			{
				StopOngoingFade();
				// Immediate fades don't claim the priority, so any later fade of equal or higher
				// priority can replace them.
				fadePlane.SetActive(true);
				SetFadePlaneBlackAlpha(1);
			}
		}

		/// <summary>
		/// Fades-Int making screen completely back without fade
		/// </summary>
		/// <param name="fadePriority">The Fade.Priority to execute the current fade request. If currentPriority has a highter priority, then this request will be ignored</param>
		public void FadeInImmediately(Priority fadePriority)
		{
			if (NewFadeAllowed(fadePriority))
			{
				StopOngoingFade();
				fadePlane.SetActive(false);
				SetFadePlaneBlackAlpha(0);
			}
		}
		
		public void SetPriorityLevel(Priority priority)
		{
			currentPriority = priority;
		}
		
		public void ClearPriorityLevel()
		{
			currentPriority = Priority.None;
		}

		private bool NewFadeAllowed(Priority newPriority)
		{
			if (CanFadeWithPriority(newPriority))
			{
				return true;
			}
			
			return false;
		}
		
		public bool CanFadeWithPriority(Priority priority)
		{
			// With nothing running the priority is None (0), so every request passes.
			return priority >= currentPriority;
		}

		private System.Collections.IEnumerator FadeFromToRoutine(float from, float to, float time, Action onComplete, bool deactivateAtEnd, float delay)
		{
			fadePlane.SetActive(true);
			// Starting below zero holds alpha at from during the delay, e.g. delay 0.5 and time 1
			// stay at from for 0.5 s, then ramp for 1 s.
			var timePassed = -delay;
			while (timePassed < time)
			{
				timePassed += Time.deltaTime;
				var fadeValue = Mathf.Lerp(from, to, Mathf.Clamp01(timePassed / time));
				SetFadePlaneBlackAlpha(fadeValue);
				yield return null;
			}

			// Only fade-ins hide the plane; after a fade-out it stays active and opaque.
			if (deactivateAtEnd)
			{
				fadePlane.SetActive(false);
			}
			
			onComplete?.Invoke();
			// Completion frees the priority, so lower-priority fades can start again.
			ClearCurrentFadeRoutine();
		}

		/// <summary>
		/// Fades the VR overlay to black, triggser onFadeIn callback, returns to transparent and finallty triggers onComplete callback 
		/// </summary>
		private System.Collections.IEnumerator FadeInOut(Action OnComplete = null, float fadeInDelay =  0, float fadeOutDelay = 0)
		{
			fadePlane.SetActive(true);
			var currentFadeValue = BaseAlphaValue;
			var fadeTime = FADE_DURATION;

			while (fadeInDelay > 0)
			{
				fadeInDelay -= Time.deltaTime;
				yield return null;
			}
			
			// At FADE_DURATION 0.05 s and 60 fps each frame adds about 0.33, so from 0 the screen
			// is black in about three frames.
			while (currentFadeValue < 1)
			{
				currentFadeValue += (Time.deltaTime / fadeTime);
				if (currentFadeValue > 1)
				{
					currentFadeValue = 1;
				}

				SetFadePlaneBlackAlpha(currentFadeValue);
				yield return null;
			}

			OnFadedIn?.Invoke();
			// Cleared so a later fade does not run this callback again.
			OnFadedIn = null;
			
			// One extra black frame so changes made in the callback apply before the screen starts
			// to clear.
			yield return null;
			
			while (fadeOutDelay > 0)
			{
				fadeOutDelay -= Time.deltaTime;
				yield return null;
			}

			while (currentFadeValue > BaseAlphaValue)
			{
				currentFadeValue -= (Time.deltaTime / fadeTime);
				if (currentFadeValue < BaseAlphaValue)
				{
					currentFadeValue = BaseAlphaValue;
				}
				
				SetFadePlaneBlackAlpha(currentFadeValue);
				yield return null;
			}

			// A nonzero base keeps the plane visible as a tint.
			if (BaseAlphaValue <= 0)
			{
				fadePlane.SetActive(false);
			}
			
			OnComplete?.Invoke();
			ClearCurrentFadeRoutine();
		}

		private void StopOngoingFade()
		{
			if (fadeCoroutine != null)
			{
				fadeData.StopCoroutine(fadeCoroutine);
				// A stopped fade gives up its priority and never calls its callbacks.
				ClearCurrentFadeRoutine();
			}
		}

		private void ClearCurrentFadeRoutine()
		{
			currentPriority = Priority.None;
			fadeCoroutine = null;
		}

		private void SetFadePlaneBlackAlpha(float alpha)
		{
			SetFadePlaneColor(0, 0 ,0, alpha);
		}

		private void SetFadePlaneColor(float r, float g, float b, float a)
		{
			// Reading the block first keeps any other properties already set on the renderer. A
			// property block changes this renderer without creating a material copy.
			fadePlaneRenderer.GetPropertyBlock(materialPropertyBlock);
			// The plane's shader must expose _BaseColor, or the fade has no visible effect.
			materialPropertyBlock.SetColor("_BaseColor", new Color(r, g, b, a));
			fadePlaneRenderer.SetPropertyBlock(materialPropertyBlock);
		}

		private float GetFadePlaneAlpha()
		{
			// Reads the last colour written to the block, not the material's own colour.
			return materialPropertyBlock.GetColor("_BaseColor").a;
		}
	}
}
