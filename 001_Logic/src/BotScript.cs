/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using Lorrevia.Input;
using Lorrevia.Utils;
using Pathfinding;
using UnityEngine;

public class BotScript : MonoBehaviour
{
}
