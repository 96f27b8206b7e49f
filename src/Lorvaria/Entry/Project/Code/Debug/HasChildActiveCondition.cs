using UnityEngine;

namespace Bowser
{
    public class HasChildActiveCondition : MonoBehaviour
    {
        [SerializeField]
        private Transform conditionObject;

        private void LateUpdate()
        {
            bool hasChildren = conditionObject.childCount > 0;
            if (gameObject.activeSelf != hasChildren)
            {
                gameObject.SetActive(hasChildren);
            }
        }
    }
}
