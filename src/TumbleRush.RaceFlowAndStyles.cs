/*
 * Runs one race from countdown to results: respawns, finish placement, spectating other racers
 * while they finish, and the final results state. It also builds the IMGUI textures and styles.
 * Respawn, finish and parking calls go to a course-specific controller when that course's Is* flag
 * and its reference are both set; otherwise generic course-index tables are used. The placements
 * dictionary maps each finished racer to its 1-based place and feeds CurrentPlace, finish waiting
 * and the results check. The won flag latches the round as over, and most entry points here return
 * early once it is set.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class TumbleRush : MonoBehaviour {
    /// <summary>
    /// Finished racers are never moved. The four pose-based modes hand the respawn entirely to
    /// their controller and skip the brain resets below; Ember Run looks up the FrostRacer
    /// component type. Every other case teleports the racer to the tutorial checkpoint or to a
    /// computed spawn.
    /// </summary>
    public void Respawn(Player racer) {
        if (!racer || HasFinished(racer)) return;
        if (IsOverUnder && overUnder) { overUnder.Respawn(racer.GetComponent<Eltavan.OverUnder.OverUnderRider>()); return; }
        if (IsSpinCircuit && spinCircuit) { spinCircuit.Respawn(racer.GetComponent<Eltavan.SpinCircuit.SpinRider>()); return; }
        if (IsFrostPeaks && frostPeaks) { frostPeaks.Respawn(racer.GetComponent<Eltavan.FrostPeaks.FrostRacer>()); return; }
        if (IsEmberRun && emberRun) { emberRun.Respawn(racer.GetComponent<Eltavan.FrostPeaks.FrostRacer>()); return; }
        Vector3 spot=tutorialMode?checkpoint:SafeRaceSpawn(racer);
        racer.Teleport(spot);
        // Each bot brain present on the racer is reset after the teleport; only the offline bot
        // receives the new spawn x.
        racer.GetComponent<OfflineRaceBot>()?.ResetBrain(spot.x);
        racer.GetComponent<Eltavan.TidalTrail.TidalTrailBrain>()?.ResetBrain();
        racer.GetComponent<Eltavan.BalanceBay.BalanceBayBot>()?.ResetBrain();
        racer.GetComponent<Eltavan.JungleRoll.JungleRollBot>()?.ResetBrain();
        // For the human, the tutorial step is recomputed from the respawn z and the change is
        // stamped in unscaled time.
        if(racer==player){tutorialStep=TutorialStepAt(spot.z);tutorialChanged=Time.unscaledTime;}
    }

    /// <summary>
    /// Picks a checkpoint at or behind the racer's current z. Three quota modes supply their own
    /// points. Course index 0 and course index 4 have their own tables, and every other index
    /// shares the last table. All generic results use y 1.55.
    /// </summary>
    Vector3 SafeRaceSpawn(Player racer) {
        if(IsJungleRoll && jungleRoll) return jungleRoll.RespawnPoint(racer);
        if(IsBalanceBay && balanceBay) return balanceBay.RespawnPoint(racer);
        if (IsTidalTrail && tidalTrail) return tidalTrail.RespawnPoint(racer);
        float z=racer.transform.position.z;
        if(courseIndex==0) {
            Vector3 possibleStart;
            // On course 0, a racer still short of z 7 goes back to its recorded start slot if one
            // exists.
            if(racerStarts.TryGetValue(racer,out possibleStart)&&z<7f) return possibleStart;
            // Snaps z down to a section centre. For example, z 50 lies in [43,59) and gives 48,
            // and anything below 7 gives -20.5. The x clamp then widens with the section: ±12 for
            // centres 48 and 58.7, ±10 from 83 on, and -3.8..3.2 before that.
            float centre=z>=111f?113f:z>=83f?87.35f:z>=59f?58.7f:z>=43f?48f:z>=30f?35.5f:z>=7f?10f:-20.5f;
            return new Vector3(centre>=83f?Mathf.Clamp(racer.transform.position.x,-10f,10f):centre>=43f?Mathf.Clamp(racer.transform.position.x,-12f,12f):Mathf.Clamp(racer.transform.position.x,-3.8f,3.2f),1.55f,centre);
        }
        if(courseIndex==4) {
            // Course 4 snaps z down to the nearest checkpoint. For example, z 160 is at least 146
            // but below 173, so it gives 149. Values below 8 give 0.
            float respawnZ=z>=216f?217:z>=194f?197:z>=173f?179:z>=146f?149:z>=126f?130:z>=104f?105:z>=84f?87:z>=68f?70:z>=47f?49:z>=27f?29:z>=8f?9:0;
            float x=Mathf.Clamp(racer.transform.position.x,-3.2f,3.2f);
            // Only the 149 checkpoint uses fixed lanes: x beyond ±0.9 becomes ±2.8, otherwise 0.
            // So x 1.5 respawns at 2.8.
            if(respawnZ>=146f && respawnZ<173f) x=x<-0.9f?-2.8f:x>0.9f?2.8f:0f;
            return new Vector3(x,1.55f,respawnZ);
        }
        // Other courses follow the same pattern, for example z 40 gives 34. A racer with a
        // recorded start keeps its starting x; others are clamped to ±3.
        float centreZ=z>=89f?90:z>=63f?65:z>=47f?50:z>=31f?34:z>=15f?18:0;
        Vector3 spawn;
        return new Vector3(racerStarts.TryGetValue(racer,out spawn)?spawn.x:Mathf.Clamp(racer.transform.position.x,-3f,3f),1.55f,centreZ);
    }

    /// <summary>
    /// Clears any spectating state and sets raceStarted back to false. The countdown end is set 3
    /// unscaled seconds ahead. Every racer is turned to face +z and frozen; movement stays off
    /// until StartRaceNow enables it.
    /// </summary>
    void BeginRaceCountdown() {
        waitingForFinishers=false;spectatedRacer=null;finishWaitingStarted=0f;
        raceStarted=false;countdownEnds=Time.unscaledTime+3.0f;goVisibleUntil=0f;
        foreach(Player racer in racers) if(racer){racer.transform.rotation=Quaternion.LookRotation(Vector3.forward,Vector3.up);racer.SetMovementEnabled(false);}
        cameraRig?.SetRaceStartView(player?player.transform:null);
        mobileControls?.SetGameplayEnabled(false);
    }

    /// <summary>
    /// The guard makes repeat calls, and calls after the round is won, do nothing. The start time
    /// uses scaled Time.time, while the GO display window of 0.9 s uses unscaled time. Racers that
    /// already have a place stay frozen.
    /// </summary>
    void StartRaceNow() {
        if(raceStarted || won) return;
        raceStarted=true;start=Time.time;goVisibleUntil=Time.unscaledTime+0.90f;
        foreach(Player racer in racers) if(!HasFinished(racer)) racer.SetMovementEnabled(true);
        mobileControls?.SetGameplayEnabled(true);
    }

    /// <summary>
    /// A finished racer reports its locked place. Any other racer starts just after the recorded
    /// places and adds one for each unfinished rival more than 0.08 ahead in z. For example, 2
    /// finished racers plus 1 rival ahead gives 4. The result is clamped to 1..racer count, and a
    /// null racer counts as last.
    /// </summary>
    public int CurrentPlace(Player racer) {
        if(!racer) return racers.Count;int qualified;
        if(placements.TryGetValue(racer,out qualified)) return qualified;int place=placements.Count+1;
        foreach(Player other in racers) if(other && other!=racer && !placements.ContainsKey(other) && other.transform.position.z>racer.transform.position.z+0.08f) place++;
        return Mathf.Clamp(place,1,Mathf.Max(1,racers.Count));
    }

    /// <summary>
    /// The mode blocks below only veto a finish; none of them record anything. A pose-based mode
    /// rejects the finish when the round is won, the race has not started, the controller or
    /// component is missing, or no finish pose exists for the next place; the pose itself is
    /// discarded. Quota modes reject finishes once their quota of places is filled.
    /// </summary>
    public void RacerFinished(Player racer) {
        if(!racer || HasFinished(racer)) return;
        if(IsOverUnder) { Vector3 p; Quaternion r; if(won || !raceStarted || !overUnder || !overUnder.TryFinishPose(racer.GetComponent<Eltavan.OverUnder.OverUnderRider>(),placements.Count+1,out p,out r)) return; }
        if(IsSpinCircuit) { Vector3 p; if(won || !raceStarted || !spinCircuit || racer.GetComponent<Eltavan.SpinCircuit.SpinRider>()==null || !spinCircuit.FinishPose(placements.Count+1,out p)) return; }
        if(IsFrostPeaks) { Vector3 p; if(won || !raceStarted || !frostPeaks || racer.GetComponent<Eltavan.FrostPeaks.FrostRacer>()==null || !frostPeaks.FinishPose(placements.Count+1,out p)) return; }
        if(IsEmberRun) { Vector3 p; if(won || !raceStarted || !emberRun || racer.GetComponent<Eltavan.FrostPeaks.FrostRacer>()==null || !emberRun.FinishPose(placements.Count+1,out p)) return; }
        if(IsJungleRoll && jungleRoll) { if(won || placements.Count>=jungleRoll.settings.Quota) return; }
        if(IsBalanceBay && balanceBay) { if(won || placements.Count>=balanceBay.settings.Quota) return; }
        if(IsTidalTrail && tidalTrail) { if(won || placements.Count>=tidalTrail.settings.Quota) return; }
        // In the tutorial only the human can finish. It latches won at once and parks the racer in
        // bay 1 without recording a placement. It also turns off camera and touch input.
        if(tutorialMode) { if(racer!=player || won) return; racer.finishTime=Elapsed;won=true;completionChanged=Time.unscaledTime;MoveToQualifiedBay(racer,1);racer.SetMovementEnabled(false);racer.Celebrate();cameraRig?.SetGameplayInput(false);mobileControls?.SetGameplayEnabled(false);return; }
        if(!raceStarted) return;
        // The place is one more than the places already recorded, so the first finisher gets 1.
        int qualified=placements.Count+1;placements[racer]=qualified;racer.SetQualifiedPlace(qualified);racer.finishTime=Elapsed;
        MoveToQualifiedBay(racer,qualified);
        racer.SetMovementEnabled(false);racer.Celebrate();
        Debug.Log("[OfflineRace] "+racer.RacerName.Replace("\n"," ")+" finished #"+qualified+" in "+racer.finishTime.ToString("0.00")+"s");
        // When the human finishes while others are still racing, spectating begins. When a bot
        // finishes during spectating, the camera moves on only if the watched racer is gone or has
        // itself finished.
        if(racer==player) {
            humanPlace=qualified;
            if(placements.Count<racers.Count) BeginFinishWaiting();
        } else if(waitingForFinishers && placements.Count<racers.Count) {
            if(!spectatedRacer || HasFinished(spectatedRacer)) RefreshSpectatorTarget();
        }
        // Quota modes end the round as soon as the quota is reached, before the all-finished
        // check. Otherwise results appear only when the human has finished and every racer holds a
        // place.
        if(IsJungleRoll && jungleRoll && placements.Count>=jungleRoll.settings.Quota) { EndJungleRollRound();return; }
        if(IsBalanceBay && balanceBay && placements.Count>=balanceBay.settings.Quota) { EndBalanceBayRound();return; }
        if(IsTidalTrail && tidalTrail && placements.Count>=tidalTrail.settings.Quota) { EndTidalTrailRound();return; }
        if(player && HasFinished(player) && placements.Count>=racers.Count) ShowRaceResults();
    }

    /// <summary>
    /// Runs once per round. It freezes the human, stamps when waiting began, picks the first
    /// spectator target and hides touch gameplay controls.
    /// </summary>
    void BeginFinishWaiting() {
        if(waitingForFinishers || won) return;
        waitingForFinishers=true;finishWaitingStarted=Time.unscaledTime;
        player?.SetMovementEnabled(false);
        spectatedRacer=null;RefreshSpectatorTarget();
        mobileControls?.SetGameplayEnabled(false);
    }

    /// <summary>
    /// Watches the unfinished bot closest to the finish gate, or no bot if none remain, and then
    /// updates the camera.
    /// </summary>
    void RefreshSpectatorTarget() {
        if(!waitingForFinishers || won) return;
        List<Player> candidates=GetSpectatorCandidates();
        spectatedRacer=candidates.Count>0?candidates[0]:null;
        ApplyWaitingCamera();
    }

    /// <summary>
    /// Returns every unfinished racer except the human. They are sorted by z distance to the finish
    /// gate plus 0.015 per unit of sideways offset. For example, 5 units short with x 4 scores
    /// 5.06. Ties fall back to ordinal name order, so the order stays stable between calls.
    /// </summary>
    List<Player> GetSpectatorCandidates() {
        List<Player> result=new List<Player>();
        foreach(Player racer in racers) if(racer && racer!=player && !HasFinished(racer)) result.Add(racer);
        result.Sort((Player a,Player b)=>{
            float distance=Mathf.Abs(finishGateZ-a.transform.position.z)+Mathf.Abs(a.transform.position.x)*0.015f;
            float otherDistance=Mathf.Abs(finishGateZ-b.transform.position.z)+Mathf.Abs(b.transform.position.x)*0.015f;
            int comparison=distance.CompareTo(otherDistance);return comparison!=0?comparison:string.CompareOrdinal(a.RacerName,b.RacerName);
        });
        return result;
    }

    /// <summary>
    /// Only the sign of direction matters, and the index wraps around. For example, with 3
    /// candidates, index 0 and direction -1 gives (0-1+3)%3 = 2. If the current target is no longer
    /// listed, a negative direction picks the last candidate and any other direction picks the
    /// first.
    /// </summary>
    void CycleSpectator(int direction) {
        if(!waitingForFinishers || won) return;
        List<Player> candidates=GetSpectatorCandidates();
        if(candidates.Count==0) { spectatedRacer=null;ApplyWaitingCamera();return; }
        int current=candidates.IndexOf(spectatedRacer);
        int next=current<0?(direction<0?candidates.Count-1:0):(current+(direction<0?-1:1)+candidates.Count)%candidates.Count;
        spectatedRacer=candidates[next];ApplyWaitingCamera();
    }

    /// <summary>
    /// Follows the spectated racer while it is still running; otherwise it falls back to the
    /// finish-waiting view centred on the human.
    /// </summary>
    void ApplyWaitingCamera() {
        if(!cameraRig) return;
        if(spectatedRacer && !HasFinished(spectatedRacer)) cameraRig.SetSpectatorTarget(spectatedRacer.transform);
        else cameraRig.SetFinishWaitingView(player?player.transform:null);
    }

    /// <summary>
    /// Lets the human jump straight to results, but only while spectating.
    /// </summary>
    void SkipFinishWaiting() {
        if(!waitingForFinishers || won) return;
        ShowRaceResults();
    }

    /// <summary>
    /// Sets won, which makes later RacerFinished, StartRaceNow and spectator calls return early. It
    /// freezes every racer and fixes the camera on the finish view.
    /// </summary>
    void ShowRaceResults() {
        if(won) return;
        waitingForFinishers=false;
        spectatedRacer=null;
        won=true;completionChanged=Time.unscaledTime;
        foreach(Player racer in racers) if(racer) racer.SetMovementEnabled(false);
        cameraRig?.SetFinishWaitingView(player?player.transform:null);
        mobileControls?.SetGameplayEnabled(false);
    }

    /// <summary>
    /// The four pose-based modes park through their controllers. In every other case, nothing
    /// happens when finishWaitingSpots is empty, even in the quota modes that have their own spots.
    /// </summary>
    void MoveToQualifiedBay(Player racer,int place) {
        if(IsOverUnder && overUnder) { overUnder.ParkRacer(racer.GetComponent<Eltavan.OverUnder.OverUnderRider>(),place);return; }
        if(IsSpinCircuit && spinCircuit) { spinCircuit.ParkRacer(racer.GetComponent<Eltavan.SpinCircuit.SpinRider>(),place);return; }
        if(IsFrostPeaks && frostPeaks) { frostPeaks.ParkRacer(racer.GetComponent<Eltavan.FrostPeaks.FrostRacer>(),place);return; }
        if(IsEmberRun && emberRun) { emberRun.ParkRacer(racer.GetComponent<Eltavan.FrostPeaks.FrostRacer>(),place);return; }
        if(!racer || finishWaitingSpots.Count==0) return;
        // Generic spots are indexed by place-1 and clamped, so places beyond the list share the
        // last spot.
        Vector3 spot=IsJungleRoll && jungleRoll?jungleRoll.WaitingSpot(place):IsBalanceBay&&balanceBay?balanceBay.WaitingSpot(place):(IsTidalTrail&&tidalTrail?tidalTrail.WaitingSpot(place):finishWaitingSpots[Mathf.Clamp(place-1,0,finishWaitingSpots.Count-1)]);
        racer.Teleport(spot);
        // Yaw 180 turns the parked racer to face -z.
        racer.transform.rotation=Quaternion.Euler(0f,180f,0f);
    }

    /// <summary>
    /// Uses the normal finish path for the human, so every guard in RacerFinished still applies.
    /// </summary>
    public void Win() { RacerFinished(player); }

    /// <summary>
    /// Maps z to a tutorial step from 0 to 7. For example, z 50 is at least 45 but below 61, so it
    /// gives step 4.
    /// </summary>
    int TutorialStepAt(float z) {
        if(z<-10f) return 0;
        if(z<8f) return 1;
        if(z<32f) return 2;
        if(z<45f) return 3;
        if(z<61f) return 4;
        if(z<84f) return 5;
        if(z<111f) return 6;
        return 7;
    }

    /// <summary>
    /// Builds a rounded rectangle from a per-pixel signed distance. dx and dy measure how far the
    /// pixel lies past an inner box inset by radius. The distance is negative inside, zero on the
    /// edge and positive outside. For example, at width 384 and radius 24, pixel x 191 gives dx =
    /// 0.5-192+24 = -167.5.
    /// </summary>
    Texture2D MakeRoundedTexture(int width,int height,float radius,Color top,Color bottom,Color border,float borderWidth) {
        Texture2D texture=new Texture2D(width,height,TextureFormat.RGBA32,false);
        texture.wrapMode=TextureWrapMode.Clamp;
        texture.filterMode=FilterMode.Bilinear;
        texture.hideFlags=HideFlags.HideAndDontSave;
        Color[] pixels=new Color[width*height];
        float centreX=width*.5f,centreY=height*.5f;
        for(int y=0;y<height;y++) {
            for(int x=0;x<width;x++) {
                float dx=Mathf.Abs(x+.5f-centreX)-centreX+radius;
                float dy=Mathf.Abs(y+.5f-centreY)-centreY+radius;
                float distance=Mathf.Sqrt(Mathf.Max(dx,0)*Mathf.Max(dx,0)+Mathf.Max(dy,0)*Mathf.Max(dy,0))+Mathf.Min(Mathf.Max(dx,dy),0)-radius;
                // Alpha 0.85-distance fades across about one pixel at the edge, which smooths the
                // corners.
                float alpha=Mathf.Clamp01(.85f-distance);
                // The gradient runs from bottom at row 0 to top at the last row.
                Color color=Color.Lerp(bottom,top,y/(float)(height-1));
                // The border colour blends in over the last borderWidth pixels inside the edge and
                // is full strength at the edge.
                if(borderWidth>0 && distance>-borderWidth) color=Color.Lerp(color,border,Mathf.Clamp01((distance+borderWidth)/borderWidth));
                color.a*=alpha;pixels[y*width+x]=color;
            }
        }
        // Apply with makeNoLongerReadable true uploads the pixels and drops the CPU copy, so the
        // texture cannot be read or edited afterwards.
        texture.SetPixels(pixels);texture.Apply(false,true);return texture;
    }

    /// <summary>
    /// Clears every cached style when the screen size changes, because many font sizes depend on
    /// Screen.height. Textures are built once, keyed on roundedMask. GUI.skin is read here, so this
    /// must run inside OnGUI.
    /// </summary>
    void PrepareGUI() {
        if(guiWidth!=Screen.width || guiHeight!=Screen.height) {
            guiWidth=Screen.width;guiHeight=Screen.height;
            title=hudTitle=label=button=tutorialTitle=tutorialBody=tutorialSmall=tutorialHint=tutorialKey=tutorialNumber=premiumButton=pauseMenuButton=pauseTitle=pauseBody=pauseOverline=pauseSecondaryButton=pauseRowTitle=pauseRowHint=pauseValue=completionTitle=completionBody=finishWaitingTitle=finishWaitingBody=finishWaitingHint=finishWaitingArrow=null;
        }
        // All six textures are created together, so checking roundedMask alone covers the whole
        // set.
        if(!roundedMask) {
            roundedMask=MakeRoundedTexture(384,128,24,Color.white,Color.white,Color.white,0);
            panelFill=MakeRoundedTexture(384,128,22,new Color(0.055f,0.075f,.22f,.98f),new Color(0.012f,.018f,.075f,.98f),new Color(.25f,.55f,1f,.42f),2);
            keyFill=MakeRoundedTexture(96,64,14,new Color(.12f,.16f,.38f,1f),new Color(.035f,.05f,.17f,1f),new Color(.65f,.78f,1f,.5f),2);
            buttonNormal=MakeRoundedTexture(320,72,20,new Color(1f,.16f,.66f,1f),new Color(.48f,.12f,.75f,1f),new Color(1f,.52f,.84f,1f),2);
            buttonHover=MakeRoundedTexture(320,72,20,new Color(.08f,.88f,1f,1f),new Color(.16f,.35f,.9f,1f),new Color(.72f,.97f,1f,1f),2);
            buttonActive=MakeRoundedTexture(320,72,20,new Color(1f,.78f,.08f,1f),new Color(1f,.32f,.12f,1f),Color.white,2);
        }
        // Creation order matters: later styles copy title, label, tutorialSmall and others, so
        // those bases must be built first in each pass.
        if(title==null) title=new GUIStyle(GUI.skin.label){fontSize=32,fontStyle=FontStyle.Bold,alignment=TextAnchor.MiddleCenter,normal={textColor=Color.white}};
        // For example, at a screen height of 1080 the size is 1080/34 = 31; at 720 the result 21
        // is clamped up to 24.
        if(hudTitle==null) hudTitle=new GUIStyle(title){fontSize=Mathf.Clamp(Screen.height/34,24,32),alignment=TextAnchor.MiddleLeft};
        if(label==null) label=new GUIStyle(title){fontSize=20};
        if(button==null) button=new GUIStyle(GUI.skin.button){fontSize=22,fontStyle=FontStyle.Bold};
        if(tutorialTitle==null) tutorialTitle=new GUIStyle(title){fontSize=Mathf.Clamp(Screen.height/34,22,30),alignment=TextAnchor.MiddleLeft};
        if(tutorialBody==null) tutorialBody=new GUIStyle(label){fontSize=Mathf.Clamp(Screen.height/56,15,20),fontStyle=FontStyle.Normal,alignment=TextAnchor.MiddleLeft,wordWrap=true,normal={textColor=new Color(.84f,.92f,1)}};
        if(tutorialSmall==null) tutorialSmall=new GUIStyle(label){fontSize=Mathf.Clamp(Screen.height/72,12,16),fontStyle=FontStyle.Bold,alignment=TextAnchor.MiddleLeft,normal={textColor=Color.white}};
        if(tutorialHint==null) tutorialHint=new GUIStyle(tutorialSmall){fontSize=Mathf.Clamp(Screen.height/78,11,14),alignment=TextAnchor.MiddleCenter,wordWrap=false,clipping=TextClipping.Clip};
        if(tutorialKey==null) tutorialKey=new GUIStyle(label){fontSize=Mathf.Clamp(Screen.height/54,16,21),fontStyle=FontStyle.Bold,alignment=TextAnchor.MiddleCenter,normal={textColor=Color.white}};
        if(tutorialNumber==null) tutorialNumber=new GUIStyle(title){fontSize=Mathf.Clamp(Screen.height/30,26,34),alignment=TextAnchor.MiddleCenter};
        if(completionTitle==null) completionTitle=new GUIStyle(title){fontSize=Mathf.Clamp(Screen.height/26,28,38),alignment=TextAnchor.MiddleCenter};
        if(completionBody==null) completionBody=new GUIStyle(label){fontSize=Mathf.Clamp(Screen.height/52,16,21),fontStyle=FontStyle.Normal,alignment=TextAnchor.MiddleCenter,normal={textColor=new Color(.82f,.92f,1)}};
        // Touch mode uses larger font ranges. The choice is fixed when the style is built and only
        // changes when the screen size changes.
        if(finishWaitingTitle==null) finishWaitingTitle=new GUIStyle(tutorialTitle){fontSize=GameInput.TouchMode?Mathf.Clamp(Screen.height/39,22,30):Mathf.Clamp(Screen.height/52,17,23),alignment=TextAnchor.MiddleCenter};
        if(finishWaitingBody==null) finishWaitingBody=new GUIStyle(tutorialSmall){fontSize=GameInput.TouchMode?Mathf.Clamp(Screen.height/56,16,22):Mathf.Clamp(Screen.height/69,13,18),alignment=TextAnchor.MiddleCenter,normal={textColor=Cyan}};
        if(finishWaitingHint==null) finishWaitingHint=new GUIStyle(tutorialHint){fontSize=GameInput.TouchMode?Mathf.Clamp(Screen.height/61,15,20):Mathf.Clamp(Screen.height/76,12,16),alignment=TextAnchor.MiddleCenter};
        if(premiumButton==null) {
            // The 20-pixel border makes the rounded texture nine-slice, so its corners stay
            // unstretched at any button size.
            premiumButton=new GUIStyle(GUI.skin.button){fontSize=Mathf.Clamp(Screen.height/43,18,25),fontStyle=FontStyle.Bold,alignment=TextAnchor.MiddleCenter,border=new RectOffset(20,20,20,20)};
            premiumButton.normal.background=buttonNormal;premiumButton.hover.background=buttonHover;premiumButton.active.background=buttonActive;
            premiumButton.normal.textColor=Color.white;premiumButton.hover.textColor=Color.white;premiumButton.active.textColor=Color.white;
        }
        if(pauseMenuButton==null) {
            pauseMenuButton=new GUIStyle(GUI.skin.button){fontSize=GameInput.TouchMode?Mathf.Clamp(Screen.height/40,22,30):Mathf.Clamp(Screen.height/58,16,21),fontStyle=FontStyle.Bold,alignment=TextAnchor.MiddleCenter,border=new RectOffset(16,16,16,16)};
            pauseMenuButton.normal.background=keyFill;pauseMenuButton.hover.background=buttonHover;pauseMenuButton.active.background=buttonActive;
            pauseMenuButton.normal.textColor=Color.white;pauseMenuButton.hover.textColor=Color.white;pauseMenuButton.active.textColor=Color.white;
        }
        // Copies pauseMenuButton, so it must be created after that style.
        if(finishWaitingArrow==null) finishWaitingArrow=new GUIStyle(pauseMenuButton){fontSize=GameInput.TouchMode?Mathf.Clamp(Screen.height/31,27,36):Mathf.Clamp(Screen.height/48,18,25),alignment=TextAnchor.MiddleCenter};
        if(pauseTitle==null) pauseTitle=new GUIStyle(completionTitle){fontSize=GameInput.TouchMode?Mathf.Clamp(Screen.height/25,31,43):Mathf.Clamp(Screen.height/30,27,37)};
        if(pauseBody==null) pauseBody=new GUIStyle(completionBody){fontSize=GameInput.TouchMode?Mathf.Clamp(Screen.height/48,18,24):Mathf.Clamp(Screen.height/58,15,20),wordWrap=true};
        if(pauseOverline==null) pauseOverline=new GUIStyle(tutorialSmall){fontSize=GameInput.TouchMode?Mathf.Clamp(Screen.height/59,16,20):Mathf.Clamp(Screen.height/73,12,16),alignment=TextAnchor.MiddleCenter,normal={textColor=Cyan}};
        if(pauseRowTitle==null) pauseRowTitle=new GUIStyle(tutorialTitle){fontSize=GameInput.TouchMode?Mathf.Clamp(Screen.height/43,21,28):Mathf.Clamp(Screen.height/59,16,21),alignment=TextAnchor.MiddleLeft};
        if(pauseRowHint==null) pauseRowHint=new GUIStyle(tutorialBody){fontSize=GameInput.TouchMode?Mathf.Clamp(Screen.height/64,14,18):Mathf.Clamp(Screen.height/75,12,15),alignment=TextAnchor.MiddleLeft};
        if(pauseValue==null) pauseValue=new GUIStyle(tutorialSmall){fontSize=GameInput.TouchMode?Mathf.Clamp(Screen.height/52,17,23):Mathf.Clamp(Screen.height/67,13,18),alignment=TextAnchor.MiddleCenter};
        if(pauseSecondaryButton==null) {
            // Starts from premiumButton's border and text colours and swaps only the normal
            // background to the key fill.
            pauseSecondaryButton=new GUIStyle(premiumButton){fontSize=GameInput.TouchMode?Mathf.Clamp(Screen.height/44,20,27):Mathf.Clamp(Screen.height/57,16,21)};
            pauseSecondaryButton.normal.background=keyFill;pauseSecondaryButton.hover.background=buttonHover;pauseSecondaryButton.active.background=buttonActive;
        }
    }

    /// <summary>
    /// GUI.color is left set to the tint, so later GUI draws keep it until the caller resets it.
    /// </summary>
    void Tint(Rect rect,Texture2D texture,Color color) {
        GUI.color=color;GUI.DrawTexture(rect,texture,ScaleMode.StretchToFill);
    }
}
