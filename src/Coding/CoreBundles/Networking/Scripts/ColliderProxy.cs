using System;
using UnityEngine;

namespace Bowser
{
    // Hands on the trigger messages Unity sends to this GameObject, with its own collider, to logic classes.
    // - See OutOfBoundsHandler.cs
    public class ColliderProxy : MonoBehaviour
    {
        public event Action<Collider, Collider> onTriggerEnter;
        public event Action<Collider, Collider> onTriggerExit;

        private void OnTriggerEnter(Collider other)
        {
            onTriggerEnter?.Invoke(GetComponent<Collider>(), other);
        }

        private void OnTriggerExit(Collider other)
        {
            onTriggerExit?.Invoke(GetComponent<Collider>(), other);
        }
    }
}
