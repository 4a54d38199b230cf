/*
 * Drives a bot runner each frame from the course's checkpoint progress: the reached checkpoint
 * selects the board to cross, or the finish approach once every board is behind. On a board it
 * asks NextObservedStep for a target tile and waits while that tile shows a warning. It re-plans
 * when the target is gone, no longer traversable or reached. Once standing on a safe last-row
 * tile, it latches leavingBoard and runs straight forward until its checkpoint changes.
 */
using UnityEngine;

namespace Eltavan.TidalTrail {
    /// <summary>
    /// Bot controller: re-plans its next step on the current board, waits while its
    /// target tile shows a warning, and heads straight off the board from the last row.
    /// </summary>
    public sealed class TidalTrailBrain : MonoBehaviour {
        public int index;
        [SerializeField, HideInInspector] private TidalTrailCourse course;
        [SerializeField, HideInInspector] private Player runner;
        [SerializeField, HideInInspector] private TidalTrailTile target;
        [SerializeField, HideInInspector] private int lastCheckpoint = -1;
        [SerializeField, HideInInspector] private float nextDecision;
        [SerializeField, HideInInspector] private bool leavingBoard;

        public void Initialize(TidalTrailCourse owner, Player racer, int botIndex) {
            course = owner; runner = racer; index = botIndex;
            runner.ConfigureBot("BOT " + (index + 1).ToString("00"), course.settings.BotSpeed(index));
            ResetBrain();
        }

        public void ResetBrain() {
            target = null; lastCheckpoint = -1; leavingBoard = false; nextDecision = 0f;
            runner?.SetAIMove(Vector3.zero, false);
        }

        private void Update() {
            if (!course) course = FindFirstObjectByType<TidalTrailCourse>();
            if (!runner) runner = GetComponent<Player>();
            // A missing reference, an unstarted race, disabled movement or a finished runner
            // zeroes the input, so the bot stands still.
            if (!course || !runner || !course.Owner || !course.Owner.RaceStarted || !runner.MovementEnabled || course.Owner.HasFinished(runner)) {
                runner?.SetAIMove(Vector3.zero, false); return;
            }
            int checkpoint = course.CheckpointOf(runner);
            if (checkpoint >= course.boards.Length) { Move(course.finishApproach.position); return; }
            var board = course.boards[checkpoint];
            if (checkpoint != lastCheckpoint) { target = null; lastCheckpoint = checkpoint; leavingBoard = false; }
            if (leavingBoard || board.BeyondGrid(transform.position)) { Move(ExitStraight(board)); return; }
            bool standingOnGoalRow = target && target.State == TidalTrailTile.Knowledge.Safe && target.row == board.rows - 1 &&
                FlatDistance(transform.position, target.StandingPoint) < 0.55f;
            if (standingOnGoalRow) { target = null; leavingBoard = true; Move(ExitStraight(board)); return; }
            if (target && target.State == TidalTrailTile.Knowledge.Warning) { runner.SetAIMove(Vector3.zero, false); return; }
            // && binds tighter than ||, so the decision delay only limits re-planning after the
            // target is reached; a missing or untraversable target re-plans at once.
            if (!target || !target.IsTraversable || FlatDistance(transform.position, target.StandingPoint) < 0.22f && Time.time >= nextDecision) {
                int id = board.NextObservedStep(transform.position, index + 1);
                target = id >= 0 ? board.tiles[id] : null;
                // Bots are staggered by index: index 5 waits 0.08 + 1 * 0.045 = 0.125 s before its
                // next re-plan.
                nextDecision = Time.time + 0.08f + (index % 4) * 0.045f;
            }
            if (target) Move(target.StandingPoint);
            else runner.SetAIMove(Vector3.zero, false);
        }

        private void Move(Vector3 point) {
            Vector3 raw = point - transform.position; raw.y = 0f;
            // Doubling and then clamping to length 1 gives full input beyond 0.5 units and slows
            // linearly closer in; 0.25 units away yields 0.5.
            runner.SetAIMove(Vector3.ClampMagnitude(raw * 2f, 1f), false);
        }

        private Vector3 ExitStraight(TidalTrailBoard board) {
            Vector3 local = board.transform.InverseTransformPoint(transform.position);
            // Keeps the bot's current lateral offset and aims 4 units past the last row's centre
            // line.
            local.z = (board.rows - 1) * board.pitch + 4f;
            return board.transform.TransformPoint(local);
        }
        private static float FlatDistance(Vector3 a, Vector3 b) { a.y = b.y = 0; return Vector3.Distance(a, b); }
    }
}
