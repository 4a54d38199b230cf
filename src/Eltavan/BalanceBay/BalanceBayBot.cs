/*
 * Drives one AI racer through a Balance Bay course by walking the course's route array, where each
 * entry is a timed gate, an island target or a set of platform options. Update first re-syncs the
 * step index whenever the runner's reached checkpoint changes, then dispatches: gates go to
 * CrossGate, and island targets and platforms become goal points passed to Move. Move turns a goal
 * into a flat direction plus a jump decision and hands both to the Player through SetAIMove.
 * Initialize has to run first, since Update does nothing while course or runner is unset.
 */
using UnityEngine;

namespace Eltavan.BalanceBay {
	// Marks a generated course assembly with a stable ID.
	public sealed class BalanceBayAssembly : MonoBehaviour { public string stableId; }
	public sealed class BalanceBayCheckpoint : MonoBehaviour { public int index; public Transform respawn; }

	// Local AI: follows the course route step by step, choosing a platform,
	// island target or timed gate for each step.
	public sealed class BalanceBayBot : MonoBehaviour {
		[SerializeField] private BalanceBayCourse course; [SerializeField] private Player runner;
		/// <summary>
		/// checkpoint starts at -1 so the first active Update sees a change and recomputes step.
		/// </summary>
		public int index; [SerializeField] private int step; [SerializeField] private BalanceBayPlatform chosen; [SerializeField] private int checkpoint = -1;
		/// <summary>
		/// jumpReady and decisionReady are Time.time deadlines; lane is the sideways offset used on
		/// the chosen platform.
		/// </summary>
		bool crossing, gateCrossing; float jumpReady, lane, decisionReady;
		public void Initialize(BalanceBayCourse owner, Player racer, int slot) { course = owner; runner = racer; index = slot; Rebind(); ResetBrain(); }
		/// <summary>
		/// The name comes from the slot, so index 0 gives "BOT 01", and speed comes from per-slot
		/// settings.
		/// </summary>
		public void Rebind() { if (runner && course) runner.ConfigureBot("BOT " + (index + 1).ToString("00"), course.settings.BotSpeed(index)); }
		public void ResetBrain() {
			chosen = null; crossing = gateCrossing = false; checkpoint = -1; jumpReady = decisionReady = 0;
			runner?.SetAIMove(Vector3.zero, false);
		}
		void Update() {
			// Each idle condition zeroes the AI input so the runner does not keep moving on the
			// last command.
			if (!course || !runner || !course.Owner || !course.Owner.RaceStarted || !course.RoundActive || !runner.MovementEnabled || course.Owner.HasFinished(runner)) { runner?.SetAIMove(Vector3.zero, false); return; }
			// Skips route entries of earlier checkpoints, then also skips an island target
			// belonging to the checkpoint just reached. For example, with reached 2 and entry
			// checkpoints 0, 1, 2 (island), 2, step ends at 3.
			int reached = course.CheckpointOf(runner); if (reached != checkpoint) { checkpoint = reached; chosen = null; crossing = gateCrossing = false; step = 0; while (step < course.route.Length && course.route[step].checkpoint < reached) step++; if (step < course.route.Length && course.route[step].islandTarget && course.route[step].checkpoint == reached) step++; }
			if (step >= course.route.Length) { Move(course.finishApproach.position, true); return; }
			var req = course.route[step];
			if (req.gate) { CrossGate(req.gate); return; }
			// index % 5 - 2 spreads bots over five lanes 0.8 apart, from -1.6 to 1.6. The step
			// advances once the bot is within 1.3 flat units.
			if (req.islandTarget) { Vector3 lily = req.islandTarget.position + req.islandTarget.right * ((index % 5 - 2) * .8f); if (FlatDistance(transform.position, lily) < 1.3f) { step++; chosen = null; } Move(lily, true); return; }
			// Score is x distance plus a jitter of 0, 1.1, 2.2 or 3.3 from (index + step*3 + i) %
			// 4, so bots at the same x pick different platforms. Example lane: index 1, step 2
			// gives (5 % 5 - 2) * .65 = -1.3.
			if (!chosen) { int best = 0; float score = float.MaxValue; for (int i = 0; i < req.options.Length; i++) { float d = Mathf.Abs(transform.position.x - req.options[i].transform.position.x) + (index + step * 3 + i) % 4 * 1.1f; if (d < score) { score = d; best = i; } } chosen = req.options[best]; crossing = false; lane = ((index * 3 + step) % 5 - 2) * .65f; }
			// crossing latches once the runner stands on the chosen platform, switching RoutePoint
			// from approach to crossing point.
			if (runner.BalanceSupport == chosen) crossing = true;
			Vector3 goal = chosen.RoutePoint(crossing, lane);
			if (crossing && FlatDistance(transform.position, goal) < 1) { step++; chosen = null; return; }
			// Jumps are allowed only on the approach, never while crossing the platform.
			Move(goal, !crossing);
		}
		void CrossGate(BalanceBayHazard gate) {
			// Gives lanes -5.25, -1.75, 1.75 and 5.25 for index % 4 of 0 to 3.
			float lane = (index % 4 - 1.5f) * 3.5f;
			Vector3 staging = gate.StagingPoint(lane), exit = gate.ExitPoint(lane);
			Vector3 localRunner = gate.transform.InverseTransformPoint(transform.position);
			if (localRunner.z < -gate.stagingDistance - 1f) gateCrossing = false; // Re-plan if the runner is back behind the staging point.
			if (!gateCrossing) {
				if (FlatDistance(transform.position, staging) > .55f) { Move(staging, true); return; }
				if (Time.time < decisionReady) { runner.SetAIMove(Vector3.zero, false); return; }
				// Throttles gate checks; for example, index 2 waits .18 + .18 = .36 s.
				decisionReady = Time.time + .18f + index % 3 * .09f;
				// Example: staging 4 plus exit 6 at speed 5 gives a 2 s crossing.
				float crossTime = (gate.stagingDistance + gate.exitDistance) / course.settings.BotSpeed(index);
				// Waits while the timing window is shut, unless the gate allows jumping.
				if (!gate.CanCross(lane, gate.Clock, crossTime) && !gate.allowJump) { runner.SetAIMove(Vector3.zero, false); return; }
				gateCrossing = true;
			}
			Move(exit, false);
			// Near the gate plane (|z| < 2.2) this later SetAIMove replaces Move's command with a
			// jump toward the exit, then sets a .9 s cooldown.
			if (gate.allowJump && runner.IsGrounded && Time.time >= jumpReady && Mathf.Abs(localRunner.z) < 2.2f) { Vector3 forward = exit - transform.position; forward.y = 0; runner.SetAIMove(forward.normalized, true); jumpReady = Time.time + .9f; }
			if (FlatDistance(transform.position, exit) < 1) { step++; gateCrossing = false; chosen = null; }
		}
		void Move(Vector3 goal, bool allowJump) {
			Vector3 delta = goal - transform.position; delta.y = 0;
			Vector3 direction = delta.sqrMagnitude > .04f ? delta.normalized : Vector3.zero;
			bool jump = false;
			// Casts down 1.65 ahead; no floor within 2.5, or a floor more than 1.65 below, counts
			// as a gap. It also jumps for a rise over .4 within 3.4, but a rise over 1.65 within
			// 2.7 cuts speed to 5% and cancels the jump.
			if (allowJump && runner.IsGrounded && Time.time >= jumpReady && direction.sqrMagnitude > .1f) { bool gap = !Physics.Raycast(transform.position + direction * 1.65f, Vector3.down, out var floor, 2.5f, ~0, QueryTriggerInteraction.Ignore) || floor.point.y < transform.position.y - 1.65f; float rise = goal.y - (transform.position.y - 1); jump = gap || (rise > .4f && delta.magnitude < 3.4f); if (rise > 1.65f && delta.magnitude < 2.7f) { direction *= .05f; jump = false; } if (jump) jumpReady = Time.time + .7f; }
			// Input scales with distance and reaches full strength from about 0.59 units away.
			runner.SetAIMove(direction * Mathf.Clamp01(delta.magnitude * 1.7f), jump);
		}
		static float FlatDistance(Vector3 a, Vector3 b) { a.y = b.y = 0; return Vector3.Distance(a, b); }
	}
}
