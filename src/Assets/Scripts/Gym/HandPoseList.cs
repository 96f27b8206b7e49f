/*
 * Asset that groups HandPoseDefinition assets into one list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.Core
{
    [CreateAssetMenu(fileName = "HandPoseList", menuName = "Bowser/HandPoseList")]
    public class HandPoseList : ScriptableObject
    {
        public List<HandPoseDefinition> handPoses;
    }
}
