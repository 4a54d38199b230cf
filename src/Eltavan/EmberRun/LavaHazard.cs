/*
 * Runs the hazards and helpers of a lava course, all timed from the shared LavaCourse clock and
 * pattern and acting on its racer list. LavaHazard poses each geyser or sweeper, knocks back or
 * burns racers it touches, and steers automated racers to jump sweepers or sidestep geysers.
 * LavaVentGate halts automated racers before a vent group until its cycle leaves time to cross,
 * and LavaIslandGuide times jumps between moving islands. LavaSign and LavaVolcano handle
 * localized text and ember animation. Execution order runs the island guide, then the vent gate,
 * then hazards within each frame.
 */
using System;
using System.Linq;
using UnityEngine;
using Eltavan.FrostPeaks;

/// <summary>
/// Travessia Vulcânica: a magma-heated run with six route sections. Lava
/// geysers and sweepers, moving obsidian islands, localized signs and ember
/// effects drive the course, and automated racers steer around the hazards.
/// </summary>
namespace Eltavan.EmberRun {
	[DefaultExecutionOrder(-20)]
	public sealed class LavaHazard : MonoBehaviour {
		public enum Kind { Geyser, Sweeper } public Kind kind; public Transform moving, warning; public LavaCourse course;
		public float period = 6, warningTime = 1.1f, activeTime = 1.6f, radius = 2.1f, reach = 6.5f, speed = 65, impact = 10; public bool burnsOnContact;
		public LavaVentGate gate; public bool Active { get; private set; } public bool Warning { get; private set; }
		/// <summary>
		/// hitAt and jumpAt are per-racer cooldown deadlines indexed by racer.slot; Update skips
		/// slots 20 and above. surfaceFitted models keep unit scale and receive a _Rise shader
		/// value instead.
		/// </summary>
		readonly float[] hitAt = new float[20], jumpAt = new float[20]; public bool surfaceFitted; public float phase = 0; MaterialPropertyBlock signal; MaterialPropertyBlock riseSignal; Renderer warningRenderer; Renderer[] fountainRenderers;
		/// <summary>
		/// Clears all cooldowns and poses the hazard at clock zero.
		/// </summary>
		public void ResetHazard() { Array.Clear(hitAt, 0, hitAt.Length); Array.Clear(jumpAt, 0, jumpAt.Length); Pose(0, course ? course.pattern : 0); }
		public void Pose(float clock, int pattern) {
			// Stagger fountains by their phase and the route pattern so they
			// don't all launch at the same moment.
			float local = Mathf.Repeat(clock + phase + pattern * 0.9f, period);
			if (kind == Kind.Geyser) {
				// With defaults (period 6, warning 1.1, active 1.6), the warning runs from 0 to
				// 1.1, the eruption from 1.1 to 2.7, and the rest of the cycle is idle.
				Warning = local < warningTime; Active = local >= warningTime && local < warningTime + activeTime;
				moving.gameObject.SetActive(Active);
				if (Active) {
					// Ramps at 7 per second at both ends, clamped to .02..1; 0.05 s into the
					// eruption gives .35, and full height comes after about 0.14 s.
					float puff = Mathf.Max(.02f, Mathf.Min(1, Mathf.Min((local - warningTime) * 7, (warningTime + activeTime - local) * 7)));
					moving.localScale = surfaceFitted ? Vector3.one : new Vector3(1, puff, 1);
					moving.localRotation = surfaceFitted ? Quaternion.identity : Quaternion.Euler(0, clock * 40, 0);
					if (surfaceFitted) { if (fountainRenderers == null) fountainRenderers = moving.GetComponentsInChildren<Renderer>(true); if (riseSignal == null) riseSignal = new MaterialPropertyBlock(); riseSignal.SetFloat("_Rise", puff); foreach (var r in fountainRenderers) r.SetPropertyBlock(riseSignal); }
				}
				if (warning) {
					// The marker pulses during the warning, holds 1.1 while active and shrinks to
					// .72 when idle.
					warning.localScale = surfaceFitted ? Vector3.one : Vector3.one * (Warning ? 1 + Mathf.Sin(clock * 22) * .09f : Active ? 1.1f : .72f);
					if (!warningRenderer) warningRenderer = warning.GetComponent<Renderer>();
					if (warningRenderer) {
						if (signal == null) signal = new MaterialPropertyBlock();
						signal.SetColor("_Color", Warning ? Color.Lerp(new Color(1,.36f,.03f), new Color(1,.95f,.65f), .5f + .5f * Mathf.Sin(clock * 22)) : Active ? new Color(1,.35f,.03f) : new Color(.34f,.12f,.045f));
						warningRenderer.SetPropertyBlock(signal);
					}
				}
			} else { Active = true; Warning = false; moving.localRotation = Quaternion.Euler(0, clock * speed + phase + pattern * 31, 0); }
		}
		/// <summary>
		/// Geysers measure flat radial distance. Sweepers rotate the point into the arm's frame
		/// using Pose's angle at clock + future, then measure to the arm segment from -reach to
		/// reach on local x at height .72, so future predicts the arm's position.
		/// </summary>
		public float Distance(Vector3 point, float future = 0) {
			Vector3 local = transform.InverseTransformPoint(point);
			if (kind == Kind.Geyser) return new Vector2(local.x, local.z).magnitude;
			local = Quaternion.Inverse(Quaternion.Euler(0, (course ? course.Clock : 0) * speed + phase + (course ? course.pattern : 0) * 31 + future * speed, 0)) * local;
			return Vector3.Distance(local, new Vector3(Mathf.Clamp(local.x, -reach, reach), .72f, 0));
		}
		void Update() {
			if (!course || !course.Ready || course.Paused) return;
			foreach (var racer in course.racers) {
				if (racer.finished || racer.slot >= hitAt.Length || !racer.enabled || course.IsBurning(racer)) continue;
				Vector3 p = racer.transform.position; Vector3 local = transform.InverseTransformPoint(p);
				// Cheap cull before the exact distance test.
				if (Mathf.Abs(local.y) > 6 || new Vector2(local.x, local.z).magnitude > reach + 5) continue;
				float d = Distance(p);
				// A geyser hits while active within radius + .4 at local height -.3 to 4.3; a
				// sweeper hits within 1.05 of its arm.
				if ((kind == Kind.Geyser ? Active && d < radius + .4f && local.y > -.3f && local.y < 4.3f : Active && d < 1.05f) && Time.time >= hitAt[racer.slot]) {
					// Burning replaces knockback and uses a longer 1.4 s cooldown.
					if (burnsOnContact) { course.Burn(racer); hitAt[racer.slot] = Time.time + 1.4f; continue; }
					// Geysers push outward, while sweepers push sideways along the spin direction
					// given by speed's sign.
					Vector3 push = kind == Kind.Geyser ? (p - transform.position).normalized : Vector3.Cross(Vector3.up, p - transform.position) * Mathf.Sign(speed);
					// A near-zero push falls back to Vector3.back, and every push is tilted 0.3
					// backward before normalizing.
					push.y = 0; if (push.sqrMagnitude < .01f) push = Vector3.back; Vector3 force = (push.normalized + Vector3.back * .3f).normalized;
					// Hits, momentum and cooldown update only when ApplyPunchImpact reports that
					// the impact landed.
					if (racer.player.ApplyPunchImpact(force, impact, 3.8f)) { racer.hits++; racer.momentum = force * 4; hitAt[racer.slot] = Time.time + 1.1f; }
				}
				// Avoidance applies only to grounded, automated, non-overridden racers off jump
				// cooldown.
				if (!racer.automated || racer.overrideInput || Time.time < jumpAt[racer.slot] || !racer.Ground(p, out RaycastHit floor, 1.5f) || racer.player.VerticalSpeed > .2f) continue;
				// Jumps if either the current distance or the one predicted .28 s ahead is under
				// 1.8. Cooldown is .85 + (2 - skill) * .06, so skill 0 waits .97 s.
				if (kind == Kind.Sweeper && Mathf.Min(Distance(p + racer.momentum * .28f, .28f), d) < 1.8f) {
					racer.player.SetAIMove(racer.momentum / 13, true); racer.jumps++; jumpAt[racer.slot] = Time.time + .85f + (2 - racer.skill) * .06f;
				} else if (!gate && kind == Kind.Geyser && (Active || Warning) && local.z < -1 && local.z > -6 && Mathf.Abs(local.x) < radius + 1) {
					float side = local.x < 0 ? -1 : 1;
					Vector3 clear = transform.right * side;
					// Sidesteps toward the side the racer is already on when there is ground 2
					// units out; otherwise it brakes.
					if (racer.Ground(p + clear * 2, out _, 2)) racer.momentum = Vector3.MoveTowards(racer.momentum, clear * racer.pace, 35 * Time.deltaTime); else racer.momentum = Vector3.MoveTowards(racer.momentum, Vector3.zero, 45 * Time.deltaTime); racer.player.SetAIMove(racer.momentum / 13, false);
				}
			}
		}
	}
	[DefaultExecutionOrder(-25)]
	public sealed class LavaVentGate : MonoBehaviour {
		public LavaCourse course; public LavaHazard[] vents;
		/// <summary>
		/// Reads only vents[0]. The window is safe when the cycle is past the eruption and the
		/// crossing ends before it wraps. With defaults and local 3.0, 2 s gives true (5 &lt; 6)
		/// and 3.5 s gives false.
		/// </summary>
		public bool SafeFor(float seconds) { if (vents == null || vents.Length == 0) return true; var vent = vents[0]; float local = Mathf.Repeat(course.Clock + vent.phase + course.pattern * .9f, vent.period); return local >= vent.warningTime + vent.activeTime && local + seconds < vent.period; }
		/// <summary>
		/// Acts in a band from 2.6 before to .5 after entry = -radius - 1.35. Example: radius 2.1,
		/// pace 6, skill 2 gives 6.7 / 6 + .22 ≈ 1.34 s; if that is unsafe, the racer is stopped
		/// and its movement disabled.
		/// </summary>
		void Update() { if (!course || !course.Ready || course.Paused) return; foreach (var racer in course.racers) { if (!racer.enabled || racer.finished || !racer.automated || racer.overrideInput || course.IsBurning(racer)) continue; Vector3 p = transform.InverseTransformPoint(racer.transform.position); float entry = -vents[0].radius - 1.35f; if (p.z > entry + .5f || p.z < entry - 2.6f || Mathf.Abs(p.x) > 10.5f || Mathf.Abs(p.y) > 4) continue; float cross = ((vents[0].radius * 2 + 2.5f) / racer.pace) + .22f + (2 - racer.skill) * .08f; if (!SafeFor(cross)) { racer.momentum = Vector3.zero; racer.player.SetAIMove(Vector3.zero, false); racer.player.SetMovementEnabled(false); } } }
	}
	/// <summary>
	/// Both axes share one sine and phase, so the island moves back and forth along a line. DeltaAt
	/// is the world-space shift from the current pose to the pose at clock.
	/// </summary>
	public sealed class LavaIsland : MonoBehaviour { public Vector3 origin, amplitude = new Vector3(3.4f,0,1.05f); public float period = 7.2f, phase; public Collider deck; public Vector3 At(float clock) => origin + new Vector3(amplitude.x * Mathf.Sin(clock * Mathf.PI * 2 / period + phase), 0, amplitude.z * Mathf.Sin(clock * Mathf.PI * 2 / period + phase)); public void Pose(float clock) => transform.localPosition = At(clock); public Vector3 DeltaAt(float clock) => transform.parent.TransformVector(At(clock) - transform.localPosition); }
	[DefaultExecutionOrder(-30)]
	public sealed class LavaIslandGuide : MonoBehaviour {
		public LavaCourse course;
		/// <summary>
		/// Per-slot jump cooldown, flight end time and target landing index; a value of
		/// islands.Length means checkpointFloors[2].
		/// </summary>
		readonly float[] jumpAt = new float[20], flightUntil = new float[20]; readonly int[] landing = new int[20];
		void Update() {
			if (!course || !course.Ready || course.Paused || course.islands.Length == 0) return;
			foreach (var r in course.racers) {
				if (!r.enabled || r.finished || !r.automated || r.overrideInput || course.IsBurning(r)) continue;
				bool grounded = r.player.VerticalSpeed <= .2f && r.Ground(r.transform.position, out _, 1.35f);
				if (!grounded && Time.time < flightUntil[r.slot]) {
					var landingBounds = landing[r.slot] < course.islands.Length ? course.islands[landing[r.slot]].deck.bounds : course.checkpointFloors[2].bounds;
					// Mid-flight, steers toward the landing deck's x kept 1.2 inside its edges,
					// with lateral input capped at ±.7 against forward 1.
					Vector3 toMid = new Vector3(Mathf.Clamp((Mathf.Clamp(r.transform.position.x, landingBounds.min.x + 1.2f, landingBounds.max.x - 1.2f) - r.transform.position.x) * 1.2f, -.7f, .7f), 0, 1).normalized;
					r.momentum = Vector3.MoveTowards(r.momentum, toMid * r.pace, 9 * Time.deltaTime); r.player.SetAIMove(r.momentum / 13, false); continue;
				}
				if (!grounded || !r.Ground(r.transform.position, out RaycastHit on, 1.35f)) {
					continue;
				}
				// -1 means the racer is on checkpointFloors[1], before the first island, and -2
				// means it is on no relevant floor.
				int idx = -2;
				if (on.collider == course.checkpointFloors[1]) idx = -1;
				for (int i = 0; i < course.islands.Length; i++) if (on.collider == course.islands[i].deck) { idx = i; break; }
				if (idx == -2) continue;
				Vector3 pos = r.transform.position; Bounds b = on.collider.bounds;
				float exit = b.max.z - pos.z;
				// Acts only within the last 3.1 units of the deck along z, or up to .4 past its
				// edge.
				if (exit > 3.1f || exit < -.4f) continue;
				Vector3 motion = Vector3.zero;
				Bounds next;
				// Shifts the next deck's bounds by its motion .55 s ahead, so the aim leads the
				// moving island.
				if (idx + 1 < course.islands.Length) { LavaIsland n = course.islands[idx + 1]; next = n.deck.bounds; motion = n.DeltaAt(course.Clock + .55f); }
				else next = new Bounds(new Vector3(0, 9, 155), new Vector3(18, .1f, 5.9f));
				float centeredX = Mathf.Clamp(pos.x, next.min.x + motion.x + 1.2f, next.max.x + motion.x - 1.2f);
				// Jumps when the gap is under 3.1 minus (2 - skill) * .12 and the racer is within
				// 2 of the aligned x.
				bool jump = next.min.z + motion.z - b.max.z < 3.1f - (2 - r.skill) * .12f && Mathf.Abs(centeredX - pos.x) < 2;
				Vector3 seek = new Vector3(Mathf.Clamp((centeredX - pos.x) * 1.5f, -1, 1), 0, 1); bool fly = false;
				r.player.SetMovementEnabled(false); r.player.SetMovementEnabled(true);
				// Close to the edge with no jump available, forward motion stops so the racer
				// waits for the next island.
				if (exit < 1 && !jump) { seek.z = 0; r.momentum.z = 0; }
				else if (exit < 1.35f && jump && Time.time >= jumpAt[r.slot]) {
					fly = true; jumpAt[r.slot] = Time.time + .8f; flightUntil[r.slot] = Time.time + .9f; landing[r.slot] = idx + 1;
					r.jumps++;
					string sectionRoute = idx + 1 < course.islands.Length ? "Island center " + (idx + 1) : "Islands checkpoint";
					// Moves the racer's route node to the entry named for its landing.
					for (int n = 0; n < course.route.Length; n++) if (course.route[n].name == sectionRoute) { r.node = n; break; }
				}
				r.momentum = Vector3.MoveTowards(r.momentum, seek.normalized * r.pace, 40 * Time.deltaTime); r.player.SetAIMove(r.momentum / 13, fly);
			}
		}
	}
	public sealed class LavaSign : MonoBehaviour {
		public bool finish;
		static readonly string[] titles = { "TRAVESSIA VULCÂNICA", "EMBER RUN", "TRAVESÍA VOLCÁNICA", "TRAVERSÉE VOLCANIQUE", "VULKANPFAD", "TRAVERSATA VULCANICA" };
		static readonly string[] finishes = { "CHEGADA", "FINISH", "META", "ARRIVÉE", "ZIEL", "ARRIVO" };
		static readonly string[,] sections = { { "01 • VALE DAS FUMAROLAS", "02 • ILHAS DE OBSIDIANA", "03 • PONTES DA FORJA", "04 • SUBIDA DA CRATERA", "05 • CÂMARA DAS ERUPÇÕES", "06 • ÚLTIMA FISSURA" },
			{ "01 • STEAM VALLEY", "02 • OBSIDIAN ISLANDS", "03 • FORGE BRIDGES", "04 • CRATER CLIMB", "05 • ERUPTION CHAMBER", "06 • FINAL FISSURE" },
			{ "01 • VALLE DE VAPOR", "02 • ISLAS DE OBSIDIANA", "03 • PUENTES DE LA FORJA", "04 • ASCENSO AL CRÁTER", "05 • CÁMARA DE ERUPCIONES", "06 • FISURA FINAL" },
			{ "01 • VALLÉE DE VAPEUR", "02 • ÎLES D'OBSIDIENNE", "03 • PONTS DE LA FORGE", "04 • MONTÉE DU CRATÈRE", "05 • SALLE DES ÉRUPTIONS", "06 • FAILLE FINALE" },
			{ "01 • DAMPFTAL", "02 • OBSIDIANINSELN", "03 • SCHMIEDEBRÜCKEN", "04 • KRATERAUFSTIEG", "05 • ERUPTIONSKAMMER", "06 • LETZTE SPALTE" },
			{ "01 • VALLE DEL VAPORE", "02 • ISOLE DI OSSIDIANA", "03 • PONTI DELLA FORGIA", "04 • SALITA AL CRATERE", "05 • SALA DELLE ERUZIONI", "06 • FESSURA FINALE" } };
		public int section = -1; // 0..5: route section sign; -1: title card or finish
		/// <summary>
		/// Clamps the language index to the six table rows.
		/// </summary>
		public static string Title(GameLanguage l) => titles[Mathf.Clamp((int)l, 0, 5)];
		/// <summary>
		/// Runs every frame, so a language change shows at once; the course's language takes
		/// precedence over L10n.Active.
		/// </summary>
		public void Refresh() { var course = GetComponentInParent<LavaCourse>(); int i = Mathf.Clamp((int)(course ? course.Language : L10n.Active), 0, 5); GetComponent<TextMesh>().text = section >= 0 ? sections[i, Mathf.Clamp(section, 0, 5)] : finish ? finishes[i] : titles[i]; }
		void Start() => Refresh();
		void Update() => Refresh();
	}
	public sealed class LavaVolcano : MonoBehaviour {
		public Transform[] embers; public ParticleSystem sparks; float[] previous;
		TrailRenderer[] trails;
		public void Pose(float time) {
			if (embers == null) return;
			// Rebuilds the trail cache whenever the embers array changes length.
			if (previous == null || previous.Length != embers.Length) { previous = new float[embers.Length]; trails = new TrailRenderer[embers.Length]; for (int i = 0; i < embers.Length; i++) trails[i] = embers[i].GetComponent<TrailRenderer>(); }
			for (int i = 0; i < embers.Length; i++) {
				// Each ember loops over 4.8 to 6.15 s, offset .69 s per index, with local
				// normalized to 0..1.
				float launch = 4.8f + i % 4 * .45f; float local = Mathf.Repeat(time + i * .69f, launch) / launch;
				float angle = i * 2.399963f + .3f, gullet = 5 + local * (38 + i % 3 * 8);
				float height = 68 + Mathf.Sin(local * Mathf.PI) * (29 + i % 4 * 4) - local * 24;
				embers[i].localPosition = new Vector3(Mathf.Sin(angle) * gullet, height, Mathf.Cos(angle) * gullet);
				// Scale falls to zero over the last seventh of each flight.
				float cooled = (.65f + i % 3 * .23f) * Mathf.Clamp01((1 - local) * 7); embers[i].localScale = Vector3.one * cooled;
				// When local wraps, the trail is cleared so it does not streak back to the launch
				// point.
				if (local < previous[i] && trails[i]) trails[i].Clear(); previous[i] = local;
			}
		}
		void Update() => Pose(Time.time);
	}
}
