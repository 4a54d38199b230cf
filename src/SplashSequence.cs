/*
 * Plays a 10.4 s opening, timed from realtimeSinceStartup, before the menu. The studio logo shows
 * until 3.2 s. The studio name with a "presents" line follows until 6.2 s. From 6.2 s the game
 * title appears with a bouncing entrance, sweeping bars, a white flash and confetti. OnGUI picks
 * the segment from elapsed time, and each segment fades through Fade. Update watches the same
 * clock and, once Duration passes, creates a MainMenu object and destroys the splash. Texture
 * paths and the studio name come from TumbleRushTemplate.Settings, read once in Awake.
 */
using UnityEngine;

/// <summary>Opening logo, studio title, then the game title before the main menu opens.</summary>
public class SplashSequence : MonoBehaviour
{
    private TumbleRushTemplateSettings template;
    Texture2D studioLogo;
    Texture2D gameTitle;
    float began;
    const float Duration = 10.4f;
    GUIStyle studioStyle, presentsStyle;

    void Awake()
    {
        template = TumbleRushTemplate.Settings;
        studioLogo = Resources.Load<Texture2D>(template.openingSplashResource);
        gameTitle = Resources.Load<Texture2D>(template.gameTitleResource);
        // realtimeSinceStartup ignores Time.timeScale, so the sequence runs even when the game is
        // paused.
        began = Time.realtimeSinceStartup;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = false;
    }

    void Update()
    {
        if (Time.realtimeSinceStartup - began >= Duration)
        {
            // Destroying the splash right after creating the menu means this switch runs once.
            new GameObject("Main Menu").AddComponent<MainMenu>();
            Destroy(gameObject);
        }
    }

    void OnGUI()
    {
        float t = Time.realtimeSinceStartup - began;
        Color oldColor = GUI.color;
        // An opaque dark backdrop covers the whole screen on each OnGUI call.
        GUI.color = new Color(.005f,.008f,.035f,1);
        GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Texture2D.whiteTexture);

        if (t < 3.2f)
        {
            // Alpha rises over 0–0.65 s and falls over 2.5–3.2 s; at t = 2.85 it is 0.5.
            float alpha = Fade(t, 0f, .65f, 2.5f, 3.2f);
            // The zoom moves between about 1.017 and 1.053.
            float zoom = 1.035f + .018f * Mathf.Sin(t * 2.8f);
            DrawImage(studioLogo, alpha, zoom);
            // The scan line moves from 0.18 of the height above the top to past the bottom,
            // repeating about every 3.2 s.
            float sweep = Mathf.Repeat(t * .42f, 1.35f) - .18f;
            GUI.color = new Color(.1f,.75f,1,alpha*.14f);
            GUI.DrawTexture(new Rect(0, Screen.height*sweep, Screen.width, 5), Texture2D.whiteTexture);
        }
        else if (t < 6.2f)
        {
            float local = t - 3.2f;
            float alpha = Fade(local, 0f, .5f, 2.25f, 3f);
            // Font sizes come from Screen.height when the styles are first made and do not change
            // after that.
            if (studioStyle==null) studioStyle=new GUIStyle(GUI.skin.label){fontSize=Mathf.Max(30,Screen.height/15),fontStyle=FontStyle.Bold,alignment=TextAnchor.MiddleCenter,normal={textColor=Color.white}};
            if (presentsStyle==null) presentsStyle=new GUIStyle(studioStyle){fontSize=Mathf.Max(15,Screen.height/35),fontStyle=FontStyle.Normal,normal={textColor=new Color(.35f,.82f,1)}};
            GUI.color = new Color(1,1,1,alpha);
            // The text starts 18 px lower and eases up into place over 0.9 s.
            float slide = Mathf.Lerp(18f, 0f, Mathf.SmoothStep(0,1,local/.9f));
            float baseY = Screen.height*.5f - 60f + slide;
            GUI.Label(new Rect(0,baseY,Screen.width,75), template.studioName, studioStyle);
            GUI.Label(new Rect(0,baseY+68f,Screen.width,42), L10n.T("splash.presents"), presentsStyle);
        }
        else
        {
            float local = t - 6.2f;
            float alpha = Fade(local, 0f, .65f, 3.25f, 4.2f);
            float x = Mathf.Clamp01(local / .9f);
            // Back-ease curve: x = 0 gives 0 and x = 1 gives 1. Mathf.Lerp clamps t to 0..1, so
            // the scale grows from 0.58 to 1 and the tilt from -7° to 0 within 0.9 s.
            float bounceScale = 1f + 2.70158f*Mathf.Pow(x-1,3) + 1.70158f*Mathf.Pow(x-1,2);
            // A decaying sine whose size is e^(-1.25·local), about 8% after 2 s.
            float wobble = Mathf.Sin(local * 9f) * Mathf.Exp(-local * 1.25f);
            float scale = Mathf.Lerp(.58f,1f,bounceScale) + wobble*.035f;
            float rotation = Mathf.Lerp(-7f,0f,bounceScale) + wobble*2.2f;

            // The top bar crosses from -width to 1.15 × width in 0.75 s; the bottom bar mirrors it
            // in the opposite direction.
            float sweep = Mathf.Lerp(-Screen.width, Screen.width*1.15f, Mathf.Clamp01(local/.75f));
            GUI.color = new Color(1,.1f,.62f,alpha*.75f); GUI.DrawTexture(new Rect(sweep, Screen.height*.18f,Screen.width*.7f,18),Texture2D.whiteTexture);
            GUI.color = new Color(.08f,.85f,1,alpha*.75f); GUI.DrawTexture(new Rect(Screen.width-sweep-Screen.width*.7f, Screen.height*.78f,Screen.width*.7f,14),Texture2D.whiteTexture);
            DrawImage(gameTitle, alpha, scale, rotation);

            // A triangular flash that peaks at 0.82 s and lasts from 0.66 to 0.98 s.
            float flash = Mathf.Clamp01(1f-Mathf.Abs(local-.82f)/.16f);
            GUI.color = new Color(1,1,1,flash*.65f); GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Texture2D.whiteTexture);
            // Confetti positions come from sines of the index, so every run shows the same
            // pattern. Repeat wraps each piece across the screen plus a margin, so it comes back
            // from the opposite edge.
            for (int i=0;i<42;i++)
            {
                float r=Mathf.Abs(Mathf.Sin(i*91.73f));
                float pieceX=Mathf.Repeat(r*Screen.width+local*(70+r*150),Screen.width+60)-30;
                float pieceY=Mathf.Repeat(Mathf.Abs(Mathf.Sin(i*37.17f))*Screen.height+local*(90+r*100),Screen.height+80)-40;
                Color c = i%4==0?new Color(1,.12f,.65f):i%4==1?new Color(.08f,.85f,1):i%4==2?new Color(1,.73f,.08f):new Color(.43f,.25f,1);
                GUI.color = new Color(c.r,c.g,c.b,alpha*.9f);
                Rect piece=new Rect(pieceX,pieceY,8+r*13,5+r*7);
                GUIUtility.RotateAroundPivot(local*150+i*31, piece.center);
                // RotateAroundPivot changes GUI.matrix, so it is reset after each piece to keep
                // rotations from adding up.
                GUI.DrawTexture(piece,Texture2D.whiteTexture); GUI.matrix=Matrix4x4.identity;
            }
        }
        GUI.color = oldColor;
    }

    float Fade(float t,float inStart,float inEnd,float outStart,float outEnd)
    {
        // Takes the lower of the rising and falling ramps, giving a fade-in, a hold and a
        // fade-out.
        return Mathf.Clamp01(Mathf.Min(Mathf.InverseLerp(inStart,inEnd,t),1-Mathf.InverseLerp(outStart,outEnd,t)));
    }

    void DrawImage(Texture2D tex, float alpha, float scale, float rotation=0)
    {
        GUI.color = new Color(1,1,1,alpha);
        // The rect is the screen scaled by scale and centered; ScaleToFit keeps the image's aspect
        // inside it.
        Rect r=new Rect(Screen.width*(1-scale)*.5f, Screen.height*(1-scale)*.5f, Screen.width*scale, Screen.height*scale);
        GUIUtility.RotateAroundPivot(rotation,new Vector2(Screen.width*.5f,Screen.height*.5f));
        // A missing texture is skipped, and the matrix is still reset.
        if(tex) GUI.DrawTexture(r,tex,ScaleMode.ScaleToFit);
        GUI.matrix=Matrix4x4.identity;
    }
}
