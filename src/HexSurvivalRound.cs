using System;
using UnityEngine;

/// <summary>
/// Pure competitive sub-state for vanishing-tile survival. It keeps the shared
/// race/win services neutral while this test mode decides eliminations and
/// an optional winner once exactly one participant remains.
/// </summary>
[Serializable]
public sealed class HexSurvivalRound
{
    /// <summary>
    /// Phases only move forward: Reset enters Countdown, Begin moves to Running, ResolveOutcome
    /// moves to Complete.
    /// </summary>
    public enum Phase { Countdown, Running, Complete }

    [SerializeField] private Phase phase;
    [SerializeField] private bool[] alive;
    [SerializeField] private int aliveCount;
    [SerializeField] private int winner = -1;

    public Phase State => phase;
    public int AliveCount => aliveCount;
    public int WinnerIndex => winner;
    public int ParticipantCount => alive == null ? 0 : alive.Length;
    public bool IsAlive(int index) => alive != null && index >= 0 && index < alive.Length && alive[index];

    /// <summary>Starts a fully alive survivor pool at the countdown phase.</summary>
    public void Reset(int participants)
    {
        if (participants < 2)
        {
            throw new ArgumentOutOfRangeException(nameof(participants), "Survival needs at least two participants.");
        }
        // The array is reused when the size matches, so every slot is refilled with true rather
        // than relying on a fresh allocation.
        if (alive == null || alive.Length != participants) alive = new bool[participants];
        for (int index = 0; index < alive.Length; index++) alive[index] = true;
        aliveCount = participants;
        winner = -1;
        phase = Phase.Countdown;
    }

    public bool Begin()
    {
        // Begin refuses a second call and any pool below two, so a round can only start once per
        // Reset.
        if (phase != Phase.Countdown || aliveCount < 2) return false;
        phase = Phase.Running;
        return true;
    }

    public bool Eliminate(int index)
    {
        // Eliminating an index that is out of range or already out returns false without touching
        // aliveCount, so duplicate falls are harmless.
        if (phase != Phase.Running || !IsAlive(index)) return false;
        alive[index] = false;
        aliveCount--;
        return true;
    }

    /// <summary>Completes elimination-only rounds at one survivor or draws on zero.</summary>
    public bool ResolveOutcome()
    {
        // Outcome is only decided at one or zero survivors; with zero the winner stays -1 and the
        // round completes as a draw.
        if (phase != Phase.Running || aliveCount > 1) return false;
        winner = -1;
        if (aliveCount == 1)
        {
            for (int index = 0; index < alive.Length; index++)
            {
                if (alive[index])
                {
                    winner = index;
                    break;
                }
            }
        }
        phase = Phase.Complete;
        return true;
    }
}
