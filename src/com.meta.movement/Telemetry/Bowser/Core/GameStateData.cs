/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Bowser.Core {
	public class GameStateData : MonoBehaviour {

	}
}
