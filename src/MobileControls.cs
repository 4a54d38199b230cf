/*
 * Holds four input and settings helpers. LocalPlayerProfile and OfflineCourseCatalog keep the
 * player name, avatar and chosen course in PlayerPrefs, clamping each stored number into range.
 * GameInput merges keyboard and gamepad input from the legacy Input axes and buttons with touch
 * values written into its static fields. MobileControls writes those values. In Update it gives at
 * most one finger each to the joystick, the look area and the jump button, and in OnGUI it draws
 * them. Gameplay reads MoveAxis directly. Jump and look must be taken through the Consume methods,
 * which clear the touch part, so each touch jump or look delta is delivered to one caller.
 */
using UnityEngine;

public static class LocalPlayerProfile
{
    const string NameKey = "TumbleRush.Profile.Name";
    const string AvatarKey = "TumbleRush.Profile.Avatar";
    public const int MaximumNameLength = 16;
    public const int AvatarCount = 6;
    public static string DisplayName
    {
        get
        {
            string fallback = L10n.T("lobby.local_player");
            // Without a stored key the localized default is returned; a stored name that is only
            // whitespace also falls back to it.
            if (!PlayerPrefs.HasKey(NameKey)) return fallback;
            string value = PlayerPrefs.GetString(NameKey, fallback).Trim();
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
    /// <summary>
    /// Out-of-range stored values are pulled into 0..5, so 9 reads as 5.
    /// </summary>
    public static int AvatarIndex => Mathf.Clamp(PlayerPrefs.GetInt(AvatarKey, 0), 0, AvatarCount - 1);
    public static void Save(string playerName, int avatarIndex)
    {
        // A null name is treated as empty. Line breaks are removed before trimming, and the result
        // is cut to 16 characters, so "  Runner\n" is saved as "Runner".
        string cleaned = (playerName ?? string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty).Trim();
        if (string.IsNullOrEmpty(cleaned)) cleaned = L10n.T("lobby.local_player");
        if (cleaned.Length > MaximumNameLength) cleaned = cleaned.Substring(0, MaximumNameLength);
        PlayerPrefs.SetString(NameKey, cleaned);
        PlayerPrefs.SetInt(AvatarKey, Mathf.Clamp(avatarIndex, 0, AvatarCount - 1));
        PlayerPrefs.Save();
    }
}

public static class OfflineCourseCatalog
{
    const string PreferenceKey = "TumbleRush.OfflineCourse";
    public const int Count = 12;
    /// <summary>
    /// Every accessor passes through Clamp, so any int maps to a course 0–11: -3 becomes 0 and 40
    /// becomes 11.
    /// </summary>
    public static int Clamp(int index) => Mathf.Clamp(index, 0, Count - 1);
    public static int SavedIndex => Clamp(PlayerPrefs.GetInt(PreferenceKey, 0));
    /// <summary>
    /// Builds localization keys, for example TitleKey(2) gives "course.2.title".
    /// </summary>
    public static string TitleKey(int index) => "course." + Clamp(index) + ".title";
    public static string BodyKey(int index) => "course." + Clamp(index) + ".body";
    public static void SaveSelection(int index)
    {
        PlayerPrefs.SetInt(PreferenceKey, Clamp(index));
        PlayerPrefs.Save();
    }
}

/// <summary>Single source for keyboard, gamepad, and mobile touch gameplay input.</summary>
public static class GameInput
{
    static Vector2 touchMove = Vector2.zero;
    static Vector2 touchLook = Vector2.zero;
    static bool touchJump;
    public static bool ForceTouchForTesting;

    public static bool TouchMode => Application.isMobilePlatform || ForceTouchForTesting;

    public static Rect GuiSafeArea
    {
        get
        {
            Rect safe = Screen.safeArea;
            // A safe area under one pixel wide or tall falls back to the full screen.
            if (safe.width < 1 || safe.height < 1)
                safe = new Rect(0, 0, Screen.width, Screen.height);
            // Screen.safeArea uses a bottom-left origin and IMGUI uses top-left, so y becomes the
            // distance from the top. With height 1000 and safe y 50, height 900, yMax is 950 and
            // the GUI y is 50.
            return new Rect(safe.x, Screen.height - safe.yMax, safe.width, safe.height);
        }
    }
    /// <summary>
    /// Keyboard or gamepad axes and touch are summed and then clamped to length 1, so (1,0) + (0,1)
    /// gives about (0.707, 0.707).
    /// </summary>
    public static Vector2 MoveAxis => Vector2.ClampMagnitude(new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical")) + touchMove, 1f);
    public static bool ConsumeJumpPressed()
    {
        // Only the touch flag is cleared; GetButtonDown stays true for the rest of the frame, so a
        // second call in the same frame still reports a keyboard jump.
        bool result = touchJump || Input.GetButtonDown("Jump");
        touchJump = false;
        return result;
    }
    public static Vector2 ConsumeLookDelta()
    {
        // Look deltas build up across frames until read, so the caller gets the total pixel
        // movement since its last call.
        Vector2 result = touchLook;
        touchLook = Vector2.zero;
        return result;
    }
    public static void SetTouchMove(Vector2 value) => touchMove = Vector2.ClampMagnitude(value, 1f);
    public static void AddTouchLook(Vector2 value) => touchLook += value;
    public static void QueueJump() => touchJump = true;
    public static void ResetTouch() { touchMove = touchLook = Vector2.zero; touchJump = false; }
}

/// <summary>Virtual joystick, camera-look finger and jump button (also usable in the editor).</summary>
public class MobileControls : MonoBehaviour
{
    /// <summary>
    /// -1 means no finger owns that control; otherwise the field holds a Touch.fingerId.
    /// </summary>
    int moveFinger = -1, lookFinger = -1, jumpFinger = -1;
    Vector2 moveOrigin, movePosition, defaultMoveCenter, jumpCenter;
    Rect safe;
    float radius;
    Texture2D circle; GUIStyle jumpStyle;
    int layoutWidth = -1, layoutHeight = -1;
    bool gameplayEnabled = true;

    void Awake()
    {
        Input.multiTouchEnabled = true; CreateCircle(); RefreshLayout();
    }

    void CreateCircle()
    {
        circle=new Texture2D(192,192,TextureFormat.RGBA32,false){wrapMode=TextureWrapMode.Clamp,filterMode=FilterMode.Bilinear,hideFlags=HideFlags.HideAndDontSave};
        Color[] pixels=new Color[192*192];Vector2 center=Vector2.one*191*.5f;float outer=192*.49f;
        // Alpha is 1 inside a radius of about 94 px and falls to 0 over one pixel past it, which
        // softens the edge.
        for(int y=0;y<192;y++)for(int x=0;x<192;x++){float a=Mathf.Clamp01(outer-Vector2.Distance(new Vector2(x,y),center)+1);pixels[y*192+x]=new Color(1,1,1,a);}
        // Uploads without mipmaps and marks the texture non-readable.
        circle.SetPixels(pixels);circle.Apply(false,true);
    }

    void RefreshLayout()
    {
        // The layout is rebuilt only when the screen size changes.
        if (layoutWidth == Screen.width && layoutHeight == Screen.height) return;
        layoutWidth = Screen.width; layoutHeight = Screen.height;
        safe = Screen.safeArea; if(safe.width<1||safe.height<1) safe=new Rect(0,0,Screen.width,Screen.height);
        // The radius is 10.5% of the smaller safe side, clamped to 54–122: a 2000×1000 safe area
        // gives 105, while a 400 px side gives 42, raised to 54.
        radius = Mathf.Clamp(Mathf.Min(safe.width,safe.height)*.105f,54,122);
        // Centers use the bottom-left coordinates that Touch.position uses.
        defaultMoveCenter = new Vector2(safe.xMin+radius*1.55f,safe.yMin+radius*1.5f);
        jumpCenter = new Vector2(safe.xMax-radius*1.55f,safe.yMin+radius*1.5f);
        // A joystick held by a finger keeps its place through a layout change.
        if(moveFinger<0) { moveOrigin=defaultMoveCenter; movePosition=moveOrigin; }
        // Clearing the style makes OnGUI rebuild it with a font sized for the new radius.
        jumpStyle=null;
    }

    /// <summary>
    /// The hit circle (0.92 × radius) is about the size of the coloured ring drawn at 1.8 × radius
    /// in diameter.
    /// </summary>
    bool InsideJump(Vector2 point)=>Vector2.Distance(point,jumpCenter)<=radius*.92f;

    void ReleaseAll()
    {
        moveFinger=lookFinger=jumpFinger=-1; moveOrigin=movePosition=defaultMoveCenter; GameInput.ResetTouch();
    }

    public void SetGameplayEnabled(bool enabled)
    {
        gameplayEnabled=enabled;
        // Releasing every finger on disable clears GameInput, so no move or jump carries over.
        if(!enabled)ReleaseAll();
    }

    void Update()
    {
        // In non-touch mode or while gameplay is off, the method returns without touching
        // GameInput.
        if (!GameInput.TouchMode || !gameplayEnabled) return; RefreshLayout();
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i); Vector2 p=touch.position;
            if(touch.phase==TouchPhase.Began)
            {
                // A new touch is checked in order: jump button first, then the joystick zone, then
                // look. A role already held by another finger passes the touch on to the next
                // check.
                if(InsideJump(p)&&jumpFinger<0){jumpFinger=touch.fingerId;GameInput.QueueJump();continue;}
                // The joystick zone is the left half, below 72% of the safe height. The base
                // appears under the thumb but is clamped to stay a radius from the left and bottom
                // edges and below 62% of the height.
                if(p.x<safe.center.x&&p.y<safe.yMin+safe.height*.72f&&moveFinger<0){moveFinger=touch.fingerId;moveOrigin=new Vector2(Mathf.Clamp(p.x,safe.xMin+radius,safe.center.x-radius*.35f),Mathf.Clamp(p.y,safe.yMin+radius,safe.yMin+safe.height*.62f));movePosition=p;GameInput.SetTouchMove(Vector2.zero);continue;}
                if(lookFinger<0){lookFinger=touch.fingerId;continue;}
            }
            if(touch.fingerId==moveFinger)
            {
                if(touch.phase==TouchPhase.Ended||touch.phase==TouchPhase.Canceled){moveFinger=-1;moveOrigin=movePosition=defaultMoveCenter;GameInput.SetTouchMove(Vector2.zero);}
                else{Vector2 delta=Vector2.ClampMagnitude(p-moveOrigin,radius);movePosition=moveOrigin+delta;GameInput.SetTouchMove(delta/radius);}
            }
            else if(touch.fingerId==lookFinger)
            {
                if(touch.phase==TouchPhase.Ended||touch.phase==TouchPhase.Canceled)lookFinger=-1;
                else if(touch.phase==TouchPhase.Moved)GameInput.AddTouchLook(touch.deltaPosition);
            }
            else if(touch.fingerId==jumpFinger)
            {
                if(touch.phase==TouchPhase.Ended||touch.phase==TouchPhase.Canceled)jumpFinger=-1;
            }
        }
        // Holds touch movement at zero whenever no finger owns the joystick.
        if(moveFinger<0)GameInput.SetTouchMove(Vector2.zero);
    }

    /// <summary>
    /// Turns a bottom-left center into an IMGUI top-left rect of the given diameter.
    /// </summary>
    Rect CircleRect(Vector2 center,float diameter)=>new Rect(center.x-diameter*.5f,Screen.height-center.y-diameter*.5f,diameter,diameter);
    void DrawCircle(Vector2 center,float diameter,Color color){GUI.color=color;GUI.DrawTexture(CircleRect(center,diameter),circle,ScaleMode.StretchToFill,true);}

    void OnGUI()
    {
        if (!GameInput.TouchMode || !gameplayEnabled || !circle) return; RefreshLayout();
        // The style is made lazily inside OnGUI, where GUI.skin can be used.
        if(jumpStyle==null)jumpStyle=new GUIStyle(GUI.skin.label){fontSize=Mathf.RoundToInt(Mathf.Clamp(radius*.24f,17,29)),fontStyle=FontStyle.Bold,alignment=TextAnchor.MiddleCenter,normal={textColor=Color.white}};
        // When idle, the joystick is drawn at its default center.
        Color old=GUI.color; Vector2 drawnOrigin=moveFinger>=0?moveOrigin:defaultMoveCenter, drawnMove=moveFinger>=0?movePosition:defaultMoveCenter;
        DrawCircle(drawnOrigin,radius*2.05f,new Color(.015f,.025f,.12f,.42f)); DrawCircle(drawnOrigin,radius*1.82f,new Color(.08f,.85f,1,.22f));
        DrawCircle(drawnMove,radius*.88f,new Color(.08f,.85f,1,moveFinger>=0?.90f:.62f)); DrawCircle(drawnMove,radius*.58f,new Color(.08f,.12f,.32f,.72f));
        DrawCircle(jumpCenter,radius*2.02f,new Color(.015f,.025f,.12f,.45f));
        DrawCircle(jumpCenter,radius*1.8f,jumpFinger>=0?new Color(1,.73f,.08f,.98f):new Color(1,.12f,.65f,.88f));
        DrawCircle(jumpCenter,radius*1.48f,new Color(.34f,.08f,.55f,.48f));
        // The caller's GUI color is restored after drawing.
        GUI.color=Color.white; GUI.Label(CircleRect(jumpCenter,radius*1.65f),L10n.T("mobile.jump"),jumpStyle); GUI.color=old;
    }
    void OnDisable()=>ReleaseAll();
    /// <summary>
    /// GameInput is static and outlives this component, so its touch state is cleared here.
    /// </summary>
    void OnDestroy(){GameInput.ResetTouch();if(circle)Destroy(circle);}
}
