/*
 * Shows the course title, or the finish word on a finish sign, in the course's sign language. It
 * runs in edit mode too and refreshes whenever that language changes. Each refresh resets the text
 * size and then shrinks it to fit maxWidth and maxHeight, never enlarging it. An out-of-range
 * language index falls back to entry 1.
 */
using UnityEngine;

namespace Eltavan.SpinCircuit
{
    [ExecuteAlways, RequireComponent(typeof(TextMesh))]
    public sealed class SpinSign : MonoBehaviour
    {
        private static readonly string[] Names = { "CIRCUITO TURBILHÃO", "WHIRL CIRCUIT", "CIRCUITO REMOLINO", "CIRCUIT TOURBILLON", "WIRBELPARCOURS", "CIRCUITO VORTICE" };
        private static readonly string[] Finish = { "CHEGADA", "FINISH", "META", "ARRIVÉE", "ZIEL", "ARRIVO" };
        public static string Title(GameLanguage language)
        {
            int i = (int)language; return Names[i < 0 || i >= Names.Length ? 1 : i];
        }
        public bool finish; public float maxWidth = 23, maxHeight = 1.3f;
        private TextMesh label; private SpinCourse course;
        /// <summary>
        /// -99 matches no language, so the first Update after enabling always refreshes.
        /// </summary>
        private GameLanguage shown = (GameLanguage)(-99);
        private void OnEnable() { shown = (GameLanguage)(-99); Refresh(); }
        private void Update()
        {
            if (!course) course = GetComponentInParent<SpinCourse>();
            if (shown != (course ? course.SignLanguage : L10n.Active)) Refresh();
        }
        public void Refresh()
        {
            label = GetComponent<TextMesh>(); course = GetComponentInParent<SpinCourse>();
            shown = course ? course.SignLanguage : L10n.Active;
            int i = (int)shown;
            if (i < 0 || i >= Names.Length) i = 1;
            label.text = finish ? Finish[i] : Names[i];
            label.characterSize = 0.34f;
            var b = GetComponent<Renderer>().bounds;
            // The scale is the smaller of the width and height ratios, capped at 1. The 0.01 floor
            // prevents dividing by zero when the text is empty.
            label.characterSize *= Mathf.Min(1, Mathf.Min(maxWidth / Mathf.Max(0.01f, b.size.x), maxHeight / Mathf.Max(0.01f, b.size.y)));
        }
    }
}
