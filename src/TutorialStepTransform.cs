/*
 * Lets a persistent object re-register its transform with tutorial steps each time the scene that
 * was active when it started becomes active again. Start does this setup only when the object sits
 * in the DontDestroyOnLoad scene and the tutorial is not done. It asks TutorialSupporter which
 * steps need this transform, subscribes to activeSceneChanged and remembers the active scene name.
 * On a switch back to that scene, each info entry is matched by step number against
 * TutorialSupporter.steps, and this transform is written into the slots that the entry flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialStepTransform : MonoBehaviour
{
    List<TutorialStepTransformInfo> infos;
    string sceneOrigin = "";
    List<InfoByScene> infoByScenes = new List<InfoByScene>();

    bool isDontDestroy;

    private void Start()
    {
        if(this.gameObject.scene.name == "DontDestroyOnLoad")
        {
            if(TutorialManager.Instance.IsDone)
            {
                return;
            }
            isDontDestroy = true;
            // TutorialSupporter fills infos through the out parameter; the scene handler checks it
            // for null before use.
            TutorialSupporter.Instance.WhatStepYouNeedMyTransform(this.transform, out infos);
            SceneManager.activeSceneChanged += SceneManager_ActiveSceneChanged;
            sceneOrigin = SceneManager.GetActiveScene().name;
        }
    }

    void Update()
    {
        
    }

    private void OnDestroy()
    {
        // Removing a handler that was never added does nothing, so this also holds for objects
        // that skipped the setup in Start.
        SceneManager.activeSceneChanged -= SceneManager_ActiveSceneChanged;
    }

    private void SceneManager_ActiveSceneChanged(Scene arg0, Scene arg1)
    {
        // With no TutorialSupporter instance there are no steps to bind to.
        if(TutorialSupporter.Instance == null)
        {
            return;
        }
        // Only a switch into the remembered scene triggers rebinding; leaving it or moving between
        // other scenes does nothing.
        if(arg1.name == sceneOrigin && infos != null)
        {
            for (int i = 0; i < infos.Count; i++)
            {
                var info = infos[i];
                // Entries still at the default step of -1 carry no step and are skipped.
                if(info.step > -1)
                {
                    Step findStep = null;
                    // Linear search by step number; the first match wins and later steps with the
                    // same number are ignored.
                    for (int j = 0; j < TutorialSupporter.Instance.steps.Length; j++)
                    {
                        if(TutorialSupporter.Instance.steps[j].step == info.step)
                        {
                            findStep = TutorialSupporter.Instance.steps[j];
                            break;
                        }
                    }
                    if(findStep != null)
                    {
                        if(info.nTransformCheck > -1)
                        {
                            if (findStep.transformsToCheck != null)
                            {
                                if (findStep.transformsToCheck.Length > info.nTransformCheck)
                                {
                                    findStep.transformsToCheck[info.nTransformCheck] = this.transform;
                                }
                                else
                                {
                                    // Grows the array just enough to hold the slot and keeps the
                                    // existing entries; e.g. nTransformCheck 3 with length 2 gives
                                    // length 4, with slot 2 left null and slot 3 set.
                                    var extendSizes = new Transform[info.nTransformCheck+1];
                                    findStep.transformsToCheck.CopyTo(extendSizes, 0);
                                    extendSizes[info.nTransformCheck] = this.transform;
                                    findStep.transformsToCheck = extendSizes;
                                }
                            }
                            else
                            {
                                findStep.transformsToCheck = new Transform[info.nTransformCheck+1];
                                findStep.transformsToCheck[info.nTransformCheck] = this.transform;
                            }
                        }
                        // The flags are independent, so one entry can make this transform the
                        // follow target, a drag end and the move transform at once.
                        if(info.isTransformFollow)
                        {
                            findStep.transformToFollow = this.transform;
                        }
                        if(info.isTransformDragTo)
                        {
                            findStep.transformDragTo = this.transform;
                        }
                        if(info.isTransformDragFrom)
                        {
                            findStep.transformDragFrom = this.transform;
                        }
                        if(info.isMove)
                        {
                            findStep.transformAllowMove = this.transform;
                        }
                    }
                }
            }
        }
    }
}

public class TutorialStepTransformInfo
{
    /// <summary>
    /// -1 means no step; only values above -1 are matched against TutorialSupporter.steps.
    /// </summary>
    public int step = -1;
    /// <summary>
    /// Index into the step's transformsToCheck; -1 leaves that array untouched.
    /// </summary>
    public int nTransformCheck = -1;
    public bool isTransformDragFrom;
    public bool isTransformDragTo;
    public bool isTransformFollow;
    public bool isMove;
}

public class InfoByScene
{
    public bool isChecked;
    public string sceneName = "";
    public List<TutorialStepTransformInfo> infos;
}
