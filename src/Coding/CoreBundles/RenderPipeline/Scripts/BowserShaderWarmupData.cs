/*
 * Inspector settings that the BowserShaderWarmup constructor reads once.
 */
using UnityEngine;

namespace Bowser
{
    public class BowserShaderWarmupData : MonoBehaviour
    {
        public BowserShaderWarmupMaterialList materialList;
        public bool logWarmedUpShaders;
        public Mesh warmUpMesh;
    }
}
