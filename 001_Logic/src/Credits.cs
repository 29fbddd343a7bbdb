/*
 * Declares no members of its own, so all behavior comes from MilkCreditsMenu.
 */
using UnityEngine;

public class Credits : MilkCreditsMenu
{
}
