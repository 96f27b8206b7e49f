/*
 * Holds per-object highlight settings plus the set of hands currently asking for a highlight.
 * Hands add and remove requests here. HighlightHandler.Tick reads the set, stores the chosen
 * source in currentSource, then applies the color, opacity, custom parameter and toggle object
 * configured here.
 */
using System.Collections.Generic;
using UnityEngine;
using InspectorToolkit;

namespace Bowser.Core
{
	public class HighlightData : MonoBehaviour
	{
		public List<Renderer> renderers;
		
		[Header("Color Change Only")]
		[Tooltip("Some Objects already have a fresnel effect and then the opacity does not need to change, only the color")]
		public bool onlyChangeColor;
		[ConditionalField("onlyChangeColor", false, true)]
		public Color highlightedColor = Color.yellow;
		[ConditionalField("onlyChangeColor", false, true)]
		public Color defaultColor = Color.white;

		[Header("Default (Fresnel opacity toggle, no color change)")]
		[Range(0, 1)]
		public float highlightedOpacity = 0.22f;

		[Header("Custom Shader Parameters")]
		public bool setCustomParameter;
		[ConditionalField("setCustomParameter", false, true)]
		public string customParameterName;

		[Header("Toggle Game Object")]
		public GameObject toggleOnHighlight;

		/// <summary>
		/// Declaration order matters: the SortedSet orders entries by this value and the handler
		/// takes the last one, so RightHand wins when both hands request.
		/// </summary>
		public enum HighlightSource { None, LeftHand, RightHand };
		public SortedSet<HighlightSource> highlightRequests = new SortedSet<HighlightSource>();
		
		
		public bool IsHighlighted => currentSource != HighlightSource.None;
		public int ActiveHighlightRequests { get; set; }
		public HighlightSource currentSource { get; set; }

		/// <summary>
		/// Duplicates and None are ignored, so each hand counts at most once.
		/// </summary>
		public void AddHighlightBy(HighlightSource source)
		{
			if (!highlightRequests.Contains(source) && source != HighlightSource.None)
			{
				highlightRequests.Add(source);
			}
		}

		public void RemoveHighlightBy(HighlightSource source)
		{
			if (highlightRequests.Contains(source) && source != HighlightSource.None)
			{
				highlightRequests.Remove(source);
			}
		}
		
		/// <summary>
		/// Clearing on disable lets the next handler Tick see zero requests and switch the
		/// highlight off.
		/// </summary>
		private void OnDisable()
		{
			highlightRequests.Clear();
		}
	}
}
