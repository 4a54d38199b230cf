/*
 * Three skill levels for offline bots, from Rookie to Expert.
 */
using UnityEngine;

public enum OfflineBotSkill
{
	Rookie,
	Regular,
	Expert
}
