/*
 * Steers a computer-controlled participant across the hex arena while a round is running. Each
 * frame Update checks whether the bot may act, re-picks a target tile at most every 0.12 s unless
 * the target is lost, and sends a flat direction plus a jump flag to the runner through SetAIMove.
 * ChooseNext scores the tiles in each HexGrid direction for free neighbours, heading and a seeded
 * random factor. The fields target, previous, nextDecision and lastJump carry the bot's memory
 * between frames, and ResetBrain clears them. Configure supplies the references and seed before
 * play.
 */
using UnityEngine;

[RequireComponent(typeof(HexSurvivalParticipant))]
public sealed class HexSurvivalBot : MonoBehaviour
{
    [SerializeField] private HexSurvivalParticipant participant;
    [SerializeField] private Player runner;
    [SerializeField] private HexTileArena arena;

    private HexTile target;
    private HexTile previous;
    private float nextDecision;
    private float lastJump;
    [SerializeField] private float speed;
    private System.Random random;

    public void Configure(HexSurvivalParticipant owner, float moveSpeed, int seed)
    {
        participant = owner;
        runner = owner.Runner;
        arena = owner.Match.Arena;
        speed = moveSpeed;
        random = new System.Random(seed);
        ResetBrain();
    }

    public void ResetBrain()
    {
        // Clearing previous as well lets the first choice after a reset go back the way the bot
        // came without the penalty.
        target = previous = null;
        nextDecision = lastJump = 0f;
        if (runner) runner.SetAIMove(Vector3.zero, false);
    }

    private void Update()
    {
        // A zero or negative delta, as when paused, also skips the frame, so no decision or jump
        // timer moves.
        if (!participant || !participant.Alive || participant.Match.Round.State != HexSurvivalRound.Phase.Running || !runner.MovementEnabled || Time.deltaTime <= 0f) return;
        // Fallback seed when Configure was never called. Index 2 gives seed 2 * 97 + 41 = 235.
        if (random == null) random = new System.Random(participant.Index * 97 + 41);
        int floor = arena.FloorBelow(participant.Feet);
        // Besides the timer, a missing, vanished or other-floor target forces a check right away.
        if (Time.time >= nextDecision || !target || target.State == HexTile.TileState.Gone || target.Floor != floor)
        {
            nextDecision = Time.time + 0.12f;
            HexTile current = arena.TileAt(floor, participant.Feet);
            Vector3 offset = target ? target.transform.position - participant.Feet : Vector3.zero; offset.y = 0f;
            // Even on the timer, a valid Ready target is kept until the bot is within about 0.67 m
            // of it flat (squared 0.45), so it does not change course mid-step.
            if (!target || target.Floor != floor || target.State != HexTile.TileState.Ready || offset.sqrMagnitude < 0.45f) ChooseNext(current, floor);
        }

        // With no target at all, the bot walks toward the arena's centre.
        Vector3 toTarget = target ? target.transform.position - participant.Feet : arena.transform.position - participant.Feet;
        toTarget.y = 0f;
        bool jump = false;
        // Jumps need a target, ground contact and 0.85 s since the last jump.
        if (target && runner.IsGrounded && Time.time - lastJump > 0.85f)
        {
            HexTile under = arena.TileAt(floor, participant.Feet);
            // Jumps when a Warning tile underfoot would vanish sooner than 48% of the time needed
            // to cross one tile. With the default spacing of about 2.77 m and speed 5, that
            // threshold is about 0.27 s. Mathf.Max keeps a speed below 1 from inflating it.
            bool collapse = under && under.State == HexTile.TileState.Warning && under.DisappearsAt - Time.time < arena.Config.NeighbourDistance / Mathf.Max(1f, speed) * 0.48f;
            // Jumps when the target is more than 1.2 tile spacings away flat, about 3.33 m by
            // default.
            bool gap = toTarget.magnitude > arena.Config.NeighbourDistance * 1.2f;
            jump = collapse || gap;
            if (jump) lastJump = Time.time;
        }
        // Inside about 0.22 m flat (squared 0.05), the bot stands still rather than jittering.
        runner.SetAIMove(toTarget.sqrMagnitude > 0.05f ? toTarget.normalized : Vector3.zero, jump);
    }

    private void ChooseNext(HexTile here, int floor)
    {
        HexTile best = null;
        float bestScore = float.NegativeInfinity;
        // With no tile underfoot, the axial coordinate is worked out from the feet's position in
        // arena-local space.
        Vector2Int coordinate = here ? new Vector2Int(here.Q, here.R) : HexGrid.Coordinate(arena.transform.InverseTransformPoint(participant.Feet), arena.Config.NeighbourDistance);
        for (int i = 0; i < HexGrid.Directions.Length; i++)
        {
            Vector2Int c = coordinate + HexGrid.Directions[i];
            HexTile candidate = arena.GetTile(floor, c.x, c.y);
            if (!candidate || candidate.State != HexTile.TileState.Ready) continue;
            // Counts the candidate's own Ready neighbours, so tiles in safer clusters score
            // higher.
            int safeNeighbours = 0;
            foreach (Vector2Int d in HexGrid.Directions)
            {
                HexTile next = arena.GetTile(floor, c.x + d.x, c.y + d.y);
                if (next && next.State == HexTile.TileState.Ready) safeNeighbours++;
            }
            Vector3 direction = candidate.transform.position - participant.Feet; direction.y = 0f;
            // Each safe neighbour adds 0.9, facing the tile adds up to 1.5, and noise adds up to
            // 0.8.
            float score = safeNeighbours * 0.9f + Vector3.Dot(transform.forward, direction.normalized) * 1.5f + (float)random.NextDouble() * 0.8f;
            // The -2 penalty stops the bot from stepping back and forth between two tiles.
            if (candidate == previous) score -= 2f;
            if (score > bestScore) { bestScore = score; best = candidate; }
        }
        // When no adjacent tile is Ready, the bot targets the nearest Ready tile on the floor.
        if (!best) best = arena.ClosestReady(floor, participant.Feet);
        previous = here;
        target = best;
    }
}
