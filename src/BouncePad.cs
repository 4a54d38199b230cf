/*
 * Empty component marked obsolete in favor of AirVent, with no behavior.
 */
using UnityEngine;

[System.Obsolete("Use AirVent. BouncePad relied on Rigidbody and is kept only for old prefab compatibility.")]
public class BouncePad : MonoBehaviour {}
