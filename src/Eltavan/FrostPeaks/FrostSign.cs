/*
 * Shows the Frost Peaks title, or the arrival word when finish is set, in the parent FrostCourse's
 * language (L10n.Active without one). The character size is reset to 0.32 and scaled down so the
 * rendered width stays within 22. ExecuteAlways lets Update re-apply it whenever the resolved
 * language changes, including in the editor.
 */
using UnityEngine;

namespace Eltavan.FrostPeaks
{
    [RequireComponent(typeof(TextMesh))][ExecuteAlways]
    public sealed class FrostSign : MonoBehaviour
    {
        public bool finish;
        GameLanguage previous = (GameLanguage)(-99);
        static readonly string[] titles = {"CUMES CONGELADOS","FROST PEAKS","CUMBRES HELADAS","SOMMETS GELÉS","FROSTGIPFEL","CIME GELATE"},
                                  arrival = {"CHEGADA","FINISH","META","ARRIVÉE","ZIEL","ARRIVO"};
        public static string Title(GameLanguage lang) => titles[Mathf.Clamp((int)lang, 0, 5)];
        public void Refresh()
        {
            FrostCourse course = GetComponentInParent<FrostCourse>();
            previous = course != null ? course.Language : L10n.Active;
            int i=Mathf.Clamp((int)previous,0,5); TextMesh text=GetComponent<TextMesh>(); text.text=finish?arrival[i]:titles[i]; text.characterSize=.32f;
            float width=text.GetComponent<Renderer>().bounds.size.x; if(width>22f) text.characterSize*=22f/width;
        }
        void OnEnable() { Refresh(); }
        void Update() { FrostCourse course=GetComponentInParent<FrostCourse>(); if(previous != (course != null ? course.Language : L10n.Active)) Refresh(); }
    }
}
