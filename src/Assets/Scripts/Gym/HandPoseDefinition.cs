/*
 * Asset holding one hand pose's parameter name, plus an int cache field Unity does not serialize.
 */
using UnityEngine;

namespace Bowser.Core
{
    [CreateAssetMenu(fileName = "NewHandPose", menuName = "Bowser/HandPose")]
    public class HandPoseDefinition : ScriptableObject
    {
        public string parameterName;

        [System.NonSerialized] public int cachedHash;
    }
}
