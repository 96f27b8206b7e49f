/*
 * Applies highlight visuals for every registered HighlightData once per Tick. Tick compares each
 * instance's request set with its currentSource and only touches renderers when the highlight
 * turns on, turns off or changes hand. The visuals are fresnel opacity or color, an optional
 * integer shader parameter and the optional toggle object, all written through one shared
 * MaterialPropertyBlock. Renderers can be added to or removed from a grabbable's highlight at
 * runtime, and an added renderer immediately gets the current state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Bowser.Core
{
	public class HighlightHandler
	{
		/// <summary>
		/// One block is reused for all renderers; each use first reloads it from the target
		/// renderer, so values from the previous renderer don't carry over and properties set
		/// elsewhere on that renderer are kept.
		/// </summary>
		private MaterialPropertyBlock materialPropertyBlock;
		private List<HighlightData> instances = new List<HighlightData>();

		const string PARAMETER_FRESNEL_OPACITY = "_FresnelOpacity";
		const string PARAMETER_FRESNEL_COLOR = "_FresnelColor";
		
		
		public HighlightHandler()
		{
			materialPropertyBlock = new MaterialPropertyBlock();
		}
		
		public void RegisterHighlightable(HighlightData instance)
		{
			instances.Add(instance);

			if (instance.toggleOnHighlight != null)
			{
				// The toggle object starts hidden, so it shows only while the object is
				// highlighted.
				instance.toggleOnHighlight.SetActive(false);
			}

			foreach (var renderer in instance.renderers)
			{
				// Missing renderers are only logged; the instance is still registered, and null
				// entries are skipped when highlights are applied.
				if (renderer == null)
				{
					BowserLog.LogError("One or more highlight renderers is missing from " + instance.gameObject.name);
				}
			}
		}

		public void Tick()
		{
			for (var i = 0; i < instances.Count; i++)
			{
				HighlightData instance = instances[i];
				// Don't re-apply highlights if they have not changed
				var count = instance.highlightRequests.Count;
				switch (instance.currentSource)
				{
					case HighlightData.HighlightSource.None:
						if (count > 0)
						{
							// Taking the last element picks the highest enum value present.
							var newSource = instance.highlightRequests.ElementAt(instance.highlightRequests.Count - 1);
							instance.currentSource = newSource;
							UpdateHighlight(instance, true);
						}

						break;
					
					case HighlightData.HighlightSource.LeftHand:
					case HighlightData.HighlightSource.RightHand:
						// All requests are gone: reset to None and restore the unhighlighted look.
						if (count == 0)
						{
							instance.currentSource = HighlightData.HighlightSource.None;
							UpdateHighlight(instance, false);
						}
						else
						{
							var newSource = instance.highlightRequests.ElementAt(instance.highlightRequests.Count - 1);
							
							//If we're highlighted but the current highlight has changed, update the current highlight.
							if (newSource != instance.currentSource)
							{
								instance.currentSource = newSource;
								UpdateHighlight(instance, true);
							}
						}
						break;
				}
				
			}
		}

		void UpdateHighlight(HighlightData instance, bool highlighted)
		{
			var renderers = instance.renderers;

			for (int i = 0; i < renderers.Count; i++)
			{
				var renderer = renderers[i];
				UpdateHighlightRenderer(instance, highlighted, renderer);
			}

			if (instance.toggleOnHighlight != null)
			{
				instance.toggleOnHighlight.SetActive(highlighted);
			}
		}

		void UpdateHighlightRenderer(HighlightData instance, bool highlighted, Renderer renderer)
		{
			if (renderer == null)
			{
				return;
			}

			renderer.GetPropertyBlock(materialPropertyBlock);
			
			if (instance.onlyChangeColor)
			{
				materialPropertyBlock.SetColor(PARAMETER_FRESNEL_COLOR, highlighted ? instance.highlightedColor : instance.defaultColor);
			}
			else
			{
				// The unhighlighted opacity is always 0, whatever highlightedOpacity is set to.
				materialPropertyBlock.SetFloat(PARAMETER_FRESNEL_OPACITY, highlighted ? instance.highlightedOpacity : 0);
			}

			if (instance.setCustomParameter)
			{
				// Set to 1 while highlighted and 0 otherwise, under the configured property name.
				materialPropertyBlock.SetInt(instance.customParameterName, highlighted ? 1 : 0);
			}
			
			renderer.SetPropertyBlock(materialPropertyBlock);
		}

		public void AddHighlightRenderer(GrabbableData grabbable, Renderer renderer)
		{
			HighlightData highlight = grabbable.highlightData;

			if (highlight != null)
			{
				highlight.renderers.Add(renderer);
				// Brings the new renderer in line with the current state, since Tick only
				// reapplies on changes.
				UpdateHighlightRenderer(highlight, highlight.IsHighlighted, renderer);
			}
			else
			{
				BowserLog.LogError($"Cannot add highlight renderer too {grabbable.gameObject.name}, it lacks a highlight data component!", this);
			}
		}

		public void RemoveHighlightRenderer(GrabbableData grabbable, Renderer renderer)
		{
			HighlightData highlight = grabbable.highlightData;

			if (highlight != null)
			{
				// The removed renderer keeps whatever property block was last applied; removal
				// only stops future updates.
				if (highlight.renderers.Contains(renderer))
				{
					highlight.renderers.Remove(renderer);
				}
				else
				{
					BowserLog.LogError($"Cannot remove highlight renderer from {grabbable.gameObject.name}, it was not added in the first place!", this);
				}
			}
			else
			{
				BowserLog.LogError($"Cannot remove highlight renderer from {grabbable.gameObject.name}, it lacks a highlight data component!", this);
			}
		}
	}
}
