/*
 * Holds serializable per-day spin save fields, plus a receipt without the Serializable attribute
 * that bundles a spin's wheel, reward, index, duplicate flag and granted coins.
 */
using System; using UnityEngine;
[Serializable] public sealed class SpinSaveData { public string skinDay; public string abilityDay; public string sharedDay; public string lastRewardId; public string[] reservedAbilities = System.Array.Empty<string>(); }
public sealed class SpinReceipt { public SpinWheel wheel; public SpinReward reward; public int index; public bool duplicate; public int coinsGranted; }
