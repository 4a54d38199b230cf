/*
 * Coordinates three lane pistons so that one lane is open and the other two are raised, and moves
 * the gap to a different lane after a random 0.72 to 0.98 s. A change runs in phases: 0 waits for
 * switchAt, 1 lowers the new lane, and 2 raises the old lane only after the new one is fully open.
 * Pistons are held in slots by their LaneIndex, and missing slots are rebuilt from child pistons.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class FactoryLanePistonGateController : MonoBehaviour
{
    [SerializeField] private FactoryLanePiston[] pistons;
    [SerializeField] private int openLane = -1;
    [SerializeField] private int pendingOpenLane = -1;
    [SerializeField] private int laneToRaise = -1;
    [SerializeField] private float switchAt;
    [SerializeField] private int transitionPhase;

    public bool ReadyForRace
    {
        get
        {
            RecoverPistons();
            // Needs all three slots filled; RecoverPistons runs first and may refill them.
            return pistons != null && pistons.Length == 3 && pistons[0] && pistons[1] && pistons[2];
        }
    }

    public void Configure(FactoryLanePiston[] values)
    {
        pistons = new FactoryLanePiston[3];
        if (values != null)
        {
            foreach (FactoryLanePiston piston in values)
            {
                // Pistons with an index outside 0 to 2 are ignored, and for a duplicate index the
                // later one takes the slot.
                if (piston && piston.LaneIndex >= 0 && piston.LaneIndex < 3)
                {
                    piston.PrepareForCoordinatedGate();
                    pistons[piston.LaneIndex] = piston;
                }
            }
        }
        openLane = -1;
        pendingOpenLane = -1;
        laneToRaise = -1;
        transitionPhase = 0;
        if (ReadyForRace) ChooseInitialPattern();
    }

    private void OnEnable()
    {
        RecoverPistons();
        if (!ReadyForRace) return;
        foreach (FactoryLanePiston piston in pistons) piston.PrepareForCoordinatedGate();
        // An openLane outside 0 to 2 means no pattern yet, so one is picked at random and snapped
        // into place.
        if (openLane < 0 || openLane >= 3) ChooseInitialPattern();
        else if (transitionPhase == 0)
        {
            // Resuming idle sets the targets without snapping, so pistons animate back to the
            // stored pattern.
            for (int i = 0; i < 3; i++) pistons[i].SetRaised(i != openLane, false);
            // Reschedules only when the stored switch time has already passed.
            if (switchAt <= Time.fixedTime) switchAt = Time.fixedTime + UnityEngine.Random.Range(0.72f, 0.98f);
        }
    }

    private void FixedUpdate()
    {
        if (!ReadyForRace) return;
        if (transitionPhase == 1)
        {
            // The old gap may not become solid until the newly opened lane has
            // travelled between its raised and retracted pose; there is no
            // instant teleport.
            if (pendingOpenLane >= 0 && pistons[pendingOpenLane].IsFullyOpen)
            {
                // The old open lane starts rising only after the new lane reports fully open.
                pistons[laneToRaise].SetRaised(true, false);
                transitionPhase = 2;
            }
        }
        else if (transitionPhase == 2)
        {
            // Phase 2 ends when the old lane is fully raised, making the pending lane the open
            // one.
            if (laneToRaise >= 0 && pistons[laneToRaise].IsFullyRaised)
            {
                openLane = pendingOpenLane;
                pendingOpenLane = -1;
                laneToRaise = -1;
                transitionPhase = 0;
                switchAt = Time.fixedTime + UnityEngine.Random.Range(0.72f, 0.98f);
            }
        }
        else if (openLane < 0 || openLane >= 3) ChooseInitialPattern();
        else if (Time.fixedTime >= switchAt) BeginPatternChange();
    }

    private void RecoverPistons()
    {
        // A complete array is kept as is; otherwise it is rebuilt from children, including
        // inactive ones.
        if (pistons != null && pistons.Length == 3 && pistons[0] && pistons[1] && pistons[2]) return;
        pistons = new FactoryLanePiston[3];
        foreach (FactoryLanePiston piston in GetComponentsInChildren<FactoryLanePiston>(true))
        {
            if (piston && piston.LaneIndex >= 0 && piston.LaneIndex < 3) { piston.PrepareForCoordinatedGate(); pistons[piston.LaneIndex] = piston; }
        }
    }

    private void ChooseInitialPattern()
    {
        openLane = UnityEngine.Random.Range(0, 3);
        pendingOpenLane = -1;
        laneToRaise = -1;
        transitionPhase = 0;
        // Snaps every piston at once with no animation.
        for (int i = 0; i < 3; i++) pistons[i].SetRaised(i != openLane, true);
        switchAt = Time.fixedTime + UnityEngine.Random.Range(0.72f, 0.98f);
    }

    private void BeginPatternChange()
    {
        // Adding 1 or 2 modulo 3 always picks a different lane; with lane 2 open, +1 gives 0 and
        // +2 gives 1.
        pendingOpenLane = (openLane + UnityEngine.Random.Range(1, 3)) % 3;
        // The lane that was open becomes the one raised in phase 2.
        laneToRaise = openLane;
        pistons[pendingOpenLane].SetRaised(false, false);
        transitionPhase = 1;
    }
}
