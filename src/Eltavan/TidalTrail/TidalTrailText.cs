/*
 * Holds three course pieces: a lookup of short interface strings for the active language, tiles
 * that reveal themselves when stepped on and drop away if false, and a water trigger. A tile goes
 * from Unknown to Safe or Gone on its first Step. After that, each call to Tick advances the fall
 * animation of a Gone tile until the tile hides. The water sends any unfinished player who touches
 * it to the course owner's Respawn.
 */
using UnityEngine;
namespace Eltavan.TidalTrail {
    public static class TidalTrailText {
        public static string T(string key) {
            // Clamps the language index to 0–5 to pick one of six translations; an unknown key
            // comes back unchanged.
            int l=Mathf.Clamp((int)L10n.Active,0,5);
            switch(key) {
                case "hint": return new[]{"DESCUBRA O CAMINHO • Verde fica. Vermelho cai.","FIND THE PATH • Green stays. Red falls.","DESCUBRE EL CAMINO • Verde queda. Rojo cae.","TROUVEZ LE CHEMIN • Le vert tient. Le rouge tombe.","FINDE DEN WEG • Grün bleibt. Rot fällt.","TROVA IL PERCORSO • Verde resta. Rosso cade."}[l];
                case "qualified": return new[]{"CLASSIFICADO!","QUALIFIED!","¡CLASIFICADO!","QUALIFIÉ !","QUALIFIZIERT!","QUALIFICATO!"}[l];
                case "eliminated": return new[]{"TENTE NOVAMENTE","TRY AGAIN","INTÉNTALO DE NUEVO","RÉESSAYEZ","NOCH EINMAL","RIPROVA"}[l];
                case "quota": return new[]{"CLASSIFICADOS","QUALIFIED","CLASIFICADOS","QUALIFIÉS","QUALIFIZIERT","QUALIFICATI"}[l];
                case "again": return new[]{"NOVA ROTA","NEW ROUTE","NUEVA RUTA","NOUVEAU CHEMIN","NEUER WEG","NUOVO PERCORSO"}[l];
                case "lobby": return new[]{"VOLTAR AO MENU","BACK TO MENU","VOLVER AL MENÚ","RETOUR AU MENU","ZUM MENÜ","TORNA AL MENU"}[l];
                default: return key;
            }
        }
    }
    public sealed class TidalTrailTile : MonoBehaviour {
        public enum Knowledge { Unknown, Safe, Warning, Gone }
        public int row, column;
        public Transform visual; public MeshRenderer face; public Collider solid; public GameObject safeMark, falseMark;
        [SerializeField] Knowledge state; [SerializeField] bool supportsPlayer; [SerializeField] float triggeredAt;
        /// <summary>
        /// The visual's starting pose is serialized along with a flag, so it is captured only once
        /// and every reset returns to it.
        /// </summary>
        [SerializeField, HideInInspector] Vector3 visualOrigin; [SerializeField, HideInInspector] Quaternion visualRotation; [SerializeField, HideInInspector] bool cached;
        MaterialPropertyBlock block;
        public Knowledge State => state;
        public bool IsTraversable => state != Knowledge.Gone && state != Knowledge.Warning;
        public bool IsCollapsed => state == Knowledge.Gone || state == Knowledge.Warning;
        public Vector3 StandingPoint => transform.TransformPoint(new Vector3(0, .5f, 0));
        /// <summary>
        /// Makes the tile unrevealed and solid again in its starting pose; safe decides what a
        /// later Step reveals.
        /// </summary>
        public void ResetTile(bool safe) { Cache(); supportsPlayer = safe; state = Knowledge.Unknown; triggeredAt = 0; visual.localPosition = visualOrigin; visual.localRotation = visualRotation; visual.gameObject.SetActive(true); solid.enabled = true; ApplyAppearance(); }
        void Cache() { if (block == null) block = new MaterialPropertyBlock(); if (cached) return; visualOrigin=visual.localPosition; visualRotation=visual.localRotation; cached=true; }
        void OnEnable() { if (cached) { Cache(); ApplyAppearance(); } }
        public bool Step(float now) {
            // Only the first Step on an unrevealed tile acts and returns true; a false tile loses
            // collision at once and sinks slightly.
            if (state != Knowledge.Unknown) return false; Cache(); triggeredAt = now;
            state = supportsPlayer ? Knowledge.Safe : Knowledge.Gone;
            if (!supportsPlayer) { solid.enabled = false; visual.localPosition = visualOrigin + Vector3.down * .06f; }
            ApplyAppearance(); return true;
        }
        public bool Tick(float now,float fallDuration) {
            if (state != Knowledge.Warning && state != Knowledge.Gone) return false; Cache(); float age = now - triggeredAt;
            // Fall progress runs from 0 to 1 over fallDuration, floored at .1 s. At halfway the
            // visual is about 3.16 below its origin, and at the end it is 8.06 below.
            state = Knowledge.Gone; solid.enabled = false; float fall = Mathf.Clamp01(age/Mathf.Max(.1f,fallDuration));
            visual.localPosition = visualOrigin + Vector3.down * (.06f + 8*(.55f*fall+.45f*fall*fall));
            visual.localRotation = visualRotation * Quaternion.Euler(fall*23, 0, fall*14);
            // Returns true while the tile is still falling; once the fall completes it hides the
            // visual and returns false.
            if (fall >= 1) { visual.gameObject.SetActive(false); return false; } return true;
        }
        void ApplyAppearance() {
            // Green marks a safe reveal, red a collapsed tile and amber an unrevealed one.
            Color colour = state == Knowledge.Safe ? new Color(.13f,.79f,.55f) : IsCollapsed ? new Color(1f,.2f,.16f) : new Color(1,.76f,.32f);
            block.SetColor("_Color", colour); face.SetPropertyBlock(block);
            if (safeMark) safeMark.SetActive(state == Knowledge.Safe); if (falseMark) falseMark.SetActive(IsCollapsed);
        }
    }
    [RequireComponent(typeof(BoxCollider))] public sealed class TidalTrailWater : MonoBehaviour {
        [field:SerializeField] public int Respawns { get; private set; }
        void OnTriggerEnter(Collider other){
            var player=other.GetComponent<Player>(); var course=GetComponentInParent<TidalTrailCourse>();
            if(player && course && course.Owner && !course.Owner.HasFinished(player)){
                // Counts the respawn and splashes on the water surface at the player's x and z,
                // then hands the player to the course owner.
                Respawns++; var bounds=GetComponent<BoxCollider>().bounds;
                WaterImpactFx.Create(new Vector3(player.transform.position.x, bounds.max.y+.06f, player.transform.position.z));
                course.Owner.Respawn(player);
            }
        }
    }
}
