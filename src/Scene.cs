/*
 * Drives a 2D scene seen through an orthographic camera. Every LateUpdate it clamps the camera's
 * size and local position. The allowed position box is interpolated between two boxes according to
 * how far the camera is zoomed. Each background plan is then placed between its own min and max
 * according to where the camera sits in that box. The Point list holds camera keyframes with move
 * and stay durations, and CurrentTime compares their sum with the main camera's audio clip; the
 * NPC list pairs animations with the names PlayNPCClip looks up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Scene : MonoBehaviour
{
    [Serializable]
    public class Plan
    {
        public Transform transfigure;
        public Vector2 minPosition, maxPosition;
    }
    
    [Serializable]
    public class Point
    {
        public Vector2 position;
        public float cameraSize, moveDuration, stayDuration;
        public Point(Vector2 position, float cameraSize) {
            this.position = position;
            this.cameraSize = cameraSize;
            moveDuration = stayDuration = 0f;
        }
    }
        
    [Serializable]
    public class NPC
    {
        public Animation animation;
        public string invokeName;
        public float invokeTime;        
        public NPC(Animation animation) {
            this.animation = animation;
            this.invokeName = animation.name;
            this.invokeTime = 0f;
        }
    }

    [Serializable]
    public class Vector2MinMax
    {
        public Vector2 minValue, maxValue;
    }
    
    [Serializable]
    public class FloatMinMax
    {
        public float minValue, maxValue;
    }
        
    public List<Plan> planList;
    public List<Point> pointList;
    public Animation[] NPCAnimationArray;
    public List<NPC> NPCList;

    public Camera sceneCamera;
    public Transform sceneCameraTransfigure, sceneTransfigure;
    public FloatMinMax sceneCameraSize;
    public Vector2MinMax sceneCameraPositionMinSize, sceneCameraPositionMaxSize;
    public bool clampSceneCamera, clampScenePlans;

    private Vector2MinMax sceneCameraPositionCurrentSize = new Vector2MinMax();
    private float sceneCameraSizePercent;
    private Vector2 sceneCameraPositionAndSizePercent;
    private string NPCMoveAnimationName = "Move";
    private Vector3 sceneCameraPosition;
    private float time;
    private Vector3 sceneCameraLPosition;
    private Vector3 scenePlanLPosition;

    /// <summary>
    /// Found lazily by searching the scene the first time it is read, then cached.
    /// </summary>
    private static Scene instance = null;
    public static Scene Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindSceneObjectsOfType(typeof(Scene))[0] as Scene;
            }
            return instance;
        } 
    }

    /// <summary>
    /// Snapshots the camera as a new point. The Vector3 position loses its z when converted to
    /// Vector2, and both durations start at zero.
    /// </summary>
    public void AddPoint()
    {
        if (sceneCamera == null || sceneCameraTransfigure == null)
        {
            return;
        }
        pointList.Add(new Point(sceneCameraTransfigure.position, sceneCamera.orthographicSize));
    }

    public void RemovePoint(Point point)
    {
        pointList.Remove(point);        
    }

    /// <summary>
    /// Moves the camera to the point while keeping its own z, clamps, and only then applies the
    /// point's size. This clamp therefore uses the previous size, and the new size is clamped by
    /// the next ClampSceneCameraValues call.
    /// </summary>
    public void DisplayPoint(Point point)
    {
        sceneCameraPosition = point.position;
        sceneCameraPosition.z = sceneCameraTransfigure.position.z;
        sceneCameraTransfigure.position = sceneCameraPosition;
        ClampSceneCameraValues();
        ClampScenePlansValues();
        sceneCamera.orthographicSize = point.cameraSize;
    }

    /// <summary>
    /// Inserting first shifts the original one place right, and RemoveAt then drops it. Moving C in
    /// [A,B,C] gives [A,C,B,C], then [A,C,B].
    /// </summary>
    public void MovePointUp(Point point)
    {
        if (pointList.IndexOf(point) == 0)
        {
            return;
        }
        int idx = pointList.IndexOf(point);
        pointList.Insert(idx - 1, point);
        pointList.RemoveAt(idx + 1);
    }
    
    /// <summary>
    /// Inserting at idx + 2 puts the copy after the next item, then the original at idx is removed.
    /// Moving A in [A,B,C] gives [A,B,A,C], then [B,A,C].
    /// </summary>
    public void MovePointDown(Point point)
    {
        if (pointList.IndexOf(point) == pointList.Count - 1)
        {
            return;
        }
        int idx = pointList.IndexOf(point);
        pointList.Insert(idx + 2, point);
        pointList.RemoveAt(idx);
    }
    
    /// <summary>
    /// Sums every point's move and stay durations, recomputing on each read and storing the result
    /// in the time field.
    /// </summary>
    public float CurrentTime
    {
        get
        {
            time = 0f;
            for (int a = 0; a < pointList.Count; a++)
            {
                time += pointList[a].moveDuration + pointList[a].stayDuration;
            }
            return time;
        }    
    }
    
    public float TimeLeft
    {
        get
        {
            return Camera.mainCamera.audio.clip.length - CurrentTime;
        }        
    }
    
    /// <summary>
    /// Only the first NPC whose invokeName matches is affected. A playing NPC blends in its Move
    /// clip, and an idle one plays its default clip.
    /// </summary>
    public void PlayNPCClip(string name)
    {
        for (int a = 0; a < NPCList.Count; a++)
        {
            if (NPCList[a].invokeName.Equals(name))
            {
                if (NPCList[a].animation.isPlaying)
                {
                    NPCList[a].animation.Blend(NPCMoveAnimationName);
                }
                else
                {
                    NPCList[a].animation.Play();
                }
                break;
            }
        }
    }
    
    public void AddNPC()
    {
        NPCList.Add(new NPC(NPCAnimationArray[0]));
    }
    
    public void RemoveNPC(int idx)
    {
        NPCList.RemoveAt(idx);
    }

    /// <summary>
    /// Steps the NPC's animation one place toward the start of NPCAnimationArray and updates
    /// invokeName to match. At the first entry, or for an animation not in the array, nothing
    /// changes.
    /// </summary>
    public void ChangeNPCAnimationIdxUp(int idx)
    {
        if (NPCAnimationArray[0].Equals(NPCList[idx].animation))
        {
            return;
        }
        for (int a = 1; a < NPCAnimationArray.Length; a++)
        {
            if (NPCAnimationArray[a].Equals(NPCList[idx].animation))
            {
                NPCList[idx].animation = NPCAnimationArray[a - 1];
                NPCList[idx].invokeName = NPCList[idx].animation.name;
                break;
            }
        }
    }

    /// <summary>
    /// Mirror of ChangeNPCAnimationIdxUp, stepping toward the end. GetUpperBound(0) is Length - 1,
    /// so the loop starts one before the last entry.
    /// </summary>
    public void ChangeNPCAnimationIdxDown(int idx)
    {
        if (NPCAnimationArray[NPCAnimationArray.GetUpperBound(0)].Equals(NPCList[idx].animation))
        {
            return;
        }
        for (int a = NPCAnimationArray.GetUpperBound(0) - 1; a >= 0; a--)
        {
            if (NPCAnimationArray[a].Equals(NPCList[idx].animation))
            {
                NPCList[idx].animation = NPCAnimationArray[a + 1];
                NPCList[idx].invokeName = NPCList[idx].animation.name;
                break;
            }
        }
    }

    #region Clamp

    /// <summary>
    /// Outside play mode this runs only when clampSceneCamera is set. The size is clamped and
    /// turned into p, from 0 at minimum to 1 at maximum. Each bound of the position box is then
    /// interpolated by p between the min-size and max-size boxes. With sizes 5 to 10 and size 7.5,
    /// p is 0.5, so a min x of -2 at min size and -6 at max size gives -4. The clamped position
    /// stays in sceneCameraLPosition for ClampScenePlansValues.
    /// </summary>
    public void ClampSceneCameraValues()
    {
        if (!Application.isPlaying && !clampSceneCamera)
        {
            return;
        }
        sceneCameraLPosition = sceneCameraTransfigure.localPosition;
        
        sceneCamera.orthographicSize = Mathf.Clamp(sceneCamera.orthographicSize, sceneCameraSize.minValue, sceneCameraSize.maxValue);
        sceneCameraSizePercent = (sceneCamera.orthographicSize - sceneCameraSize.minValue) / (sceneCameraSize.maxValue - sceneCameraSize.minValue);

        sceneCameraPositionCurrentSize.minValue.x = sceneCameraPositionMinSize.minValue.x + (sceneCameraPositionMaxSize.minValue.x - sceneCameraPositionMinSize.minValue.x) * sceneCameraSizePercent;
        // Written from the max side with 1 - p, this is the same linear interpolation. Max x
        // values of 2 and 6 at p 0.5 give 6 - 4 * 0.5 = 4.
        sceneCameraPositionCurrentSize.maxValue.x = sceneCameraPositionMaxSize.maxValue.x - (sceneCameraPositionMaxSize.maxValue.x - sceneCameraPositionMinSize.maxValue.x) * (1 - sceneCameraSizePercent);
         
        sceneCameraPositionCurrentSize.minValue.y = sceneCameraPositionMinSize.minValue.y + (sceneCameraPositionMaxSize.minValue.y - sceneCameraPositionMinSize.minValue.y) * sceneCameraSizePercent;
        sceneCameraPositionCurrentSize.maxValue.y = sceneCameraPositionMaxSize.maxValue.y - (sceneCameraPositionMaxSize.maxValue.y - sceneCameraPositionMinSize.maxValue.y) * (1 - sceneCameraSizePercent);

        sceneCameraLPosition.x = Mathf.Clamp(sceneCameraLPosition.x, sceneCameraPositionCurrentSize.minValue.x, sceneCameraPositionCurrentSize.maxValue.x);
        sceneCameraLPosition.y = Mathf.Clamp(sceneCameraLPosition.y, sceneCameraPositionCurrentSize.minValue.y, sceneCameraPositionCurrentSize.maxValue.y);
        
        sceneCameraTransfigure.localPosition = sceneCameraLPosition;
    }
    
    /// <summary>
    /// Reads the position and box left by ClampSceneCameraValues, so it must run after it. In edit
    /// mode it also requires clampSceneCamera, so its inputs come from a camera clamp that was
    /// allowed to run.
    /// </summary>
    public void ClampScenePlansValues()
    {
        if (!Application.isPlaying)
        {
            if (!clampSceneCamera || !clampScenePlans)
            {
                return;
            }
        }        
        // The camera's place in its box becomes a fraction per axis. An x of 0 in a box from -4 to
        // 4 gives 0.5, and a plan with min x 10 and max x -10 then sits at 0.
        sceneCameraPositionAndSizePercent.x = (sceneCameraLPosition.x - sceneCameraPositionCurrentSize.minValue.x) / (sceneCameraPositionCurrentSize.maxValue.x - sceneCameraPositionCurrentSize.minValue.x);
        sceneCameraPositionAndSizePercent.y = (sceneCameraLPosition.y - sceneCameraPositionCurrentSize.minValue.y) / (sceneCameraPositionCurrentSize.maxValue.y - sceneCameraPositionCurrentSize.minValue.y);

        for (int a = 0; a < planList.Count; a++)
        {
            scenePlanLPosition = planList[a].transfigure.localPosition;

            scenePlanLPosition.x = planList[a].minPosition.x + (planList[a].maxPosition.x - planList[a].minPosition.x) * sceneCameraPositionAndSizePercent.x;
            scenePlanLPosition.y = planList[a].minPosition.y + (planList[a].maxPosition.y - planList[a].minPosition.y) * sceneCameraPositionAndSizePercent.y;
            
            planList[a].transfigure.localPosition = scenePlanLPosition;
        }
    }
    #endregion

    /// <summary>
    /// Camera first, then plans, since the plans read the camera clamp's results.
    /// </summary>
    void LateUpdate()
    {
        ClampSceneCameraValues();
        ClampScenePlansValues();
    }
}
