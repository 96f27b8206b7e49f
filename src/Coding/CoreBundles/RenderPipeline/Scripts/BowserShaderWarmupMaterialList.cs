/*
 * An asset made from the Bowser/ShaderWarmup menu. BowserShaderWarmup draws its materials array,
 * skipping any null entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    [CreateAssetMenu(fileName = "MaterialList", menuName = "Bowser/ShaderWarmup/New Material List")]
    public class BowserShaderWarmupMaterialList : ScriptableObject
    {
        public Object[] scenes;
        public string[] prefabLocations;
        public Material[] materials;
        public string assetPathMustContain = "Bowser";
    }
}
