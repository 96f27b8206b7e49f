using UnityEngine;

namespace Bowser
{
    /// <summary>
    /// Each frame, shows this object's children only while conditionObject has at least one child.
    /// </summary>
    public class HasChildActiveCondition : MonoBehaviour
    {
        [SerializeField]
        private Transform conditionObject;

        private void LateUpdate()
        {
            // Shows or hides its children: this object stays active, or it would stop checking
            bool hasChildren = conditionObject.childCount > 0;
            foreach (Transform child in transform)
            {
                // Compared first so SetActive runs only when the state changes.
                if (child.gameObject.activeSelf != hasChildren)
                {
                    child.gameObject.SetActive(hasChildren);
                }
            }
        }
    }
}
