/*
 * Runs a step-by-step tutorial overlay as a singleton component. It resumes from the step saved in
 * ServiceCenter's player data, gets each Step from TutorialSupporter, and points a TutorialMasker
 * at that step's target, with a looping hand pointer for drag steps and an arrow otherwise. Steps
 * advance through NextStep, which is started by taps, drags, checkpoints, timeouts or a skip
 * condition polled in Update. ShowCurrentStep redraws the saved step at start and on every scene
 * change without advancing it. NextStep will not start while IsProcessing is set, and once
 * tutorialStep passes tutorialMaxStep the overlay is hidden and IsDone is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TutorialManager : MonoBehaviour {

	/// <summary>
	/// Copied from the description of each step when it is displayed.
	/// </summary>
	public string tutorialStepDesc = "";

	/// <summary>
	/// Set at the end of Start, after the saved step has been read.
	/// </summary>
	public bool IsLoaded;

	/// <summary>
	/// Set once tutorialStep passes tutorialMaxStep, in Start or in Update; after that NextStep
	/// exits at once and Update stops polling skip conditions.
	/// </summary>
	public bool IsDone;

	/// <summary>
	/// Value 0 means not started (the N key starts it), 1 to tutorialMaxStep are shown steps, and
	/// anything higher means finished.
	/// </summary>
	public int tutorialStep;

	public bool IsShowing;

	public int tutorialMaxStep;

	/// <summary>
	/// True while NextStep or ShowCurrentStep is building a step; NextStep returns immediately
	/// while it is set.
	/// </summary>
	public bool IsProcessing;

	/// <summary>
	/// Cleared before a follow-until step's checkBy callback runs; the callback must set it true or
	/// NextStep refuses to advance.
	/// </summary>
	public bool IsUntilCheckPass;

	public Camera tutorialCamera;

	public bool IsCheckpoint {
		get {
			if (currentStep == null) {
				return false;
			}

			return currentStep.isMultiCheck || currentStep.isMultiNameCheck;
		}
	}

	public bool IsNotUI {
		get {
			if (currentStep == null) {
				return false;
			}

			return currentStep.isNotUI;
		}
	}

	/// <summary>
	/// Maps to the step's isWait flag.
	/// </summary>
	public bool IsNoTouch {
		get {
			if (currentStep == null) {
				return false;
			}

			return currentStep.isWait;
		}
	}

	public bool IsDrag {
		get {
			if (currentStep == null) {
				return false;
			}

			return currentStep.isDrag;
		}
	}

	/// <summary>
	/// Taken from the same GameObject in Start.
	/// </summary>
	TutorialMasker masker;

	/// <summary>
	/// Child "Hand"; NextStep and ShowCurrentStep use it and arrow without null checks, so both
	/// children must exist.
	/// </summary>
	Transform pointer;

	Transform arrow;

	Step currentStep;

	/// <summary>
	/// Checkpoint transforms already hit during an ALL-type check step, kept without duplicates.
	/// </summary>
	List<Transform> checkpoints = new List<Transform>();

	/// <summary>
	/// Reset to false at the start of each coroutine and set to skipCheck when a step lookup
	/// returns null.
	/// </summary>
	bool bPrevIsSkipCheck;

	/// <summary>
	/// Looping drag animation of the hand; killed before another step is set up.
	/// </summary>
	Sequence pointerSequence;

	int countWait;

	/// <summary>
	/// Countdown that limits Update's skip polling to once every 0.5 seconds.
	/// </summary>
	float fTimer;

	/// <summary>
	/// Marks a duplicate destroyed in Awake, so that its OnDestroy leaves the live instance and its
	/// scene subscription alone.
	/// </summary>
	private bool bSkipDestroy;
	
	private static TutorialManager _instance;
	public static TutorialManager Instance { get { return _instance; } }

	/// <summary>
	/// A second instance destroys its own GameObject and keeps the first one as Instance.
	/// </summary>
	private void Awake() {
		if (_instance != null && _instance != this) {
			bSkipDestroy = true;
			Destroy(this.gameObject);
			return;
		}

		_instance = this;
	}

	// Use this for initialization
	void Start() {
		masker = GetComponent<TutorialMasker>();

		if (transform.childCount > 0) {
			pointer = transform.Find("Hand");

			if (pointer) {
				pointer.gameObject.SetActive(false);
			}

			arrow = transform.Find("Arrow");

			if (arrow) {
				arrow.gameObject.SetActive(false);
			}
		}

		// Must be true before ShowCurrentStep runs, or that coroutine exits without drawing
		// anything.
		IsShowing = true;

		SceneManager.activeSceneChanged += SceneManager_ActiveSceneChanged;


		tutorialStep = ServiceCenter.Instance.playerData.tutorialStep;

		// A saved step inside the valid range is redrawn at once; step 0 waits for the N key.
		if (tutorialStep > 0 && tutorialStep <= tutorialMaxStep) {
			StartCoroutine(ShowCurrentStep());
		}

		if (tutorialStep > tutorialMaxStep) {
			IsDone = true;
		}

		// Used to turn drag endpoints into screen positions for the hand pointer.
		tutorialCamera = Camera.main;

		IsLoaded = true;
	}

	// Update is called once per frame
	void Update() {

		if (Input.GetKeyUp(KeyCode.N)) {
			// Starts the tutorial from step 0 with firststep and skipCheck set, which is the only
			// way NextStep proceeds with no current step.
			if (tutorialStep == 0 && !Instance.IsProcessing) {
				StartCoroutine(NextStep(transform, true, true));
			}
		}

		// The arrow tracks the mask every frame, unless the step checks exactly one transform:
		// then it sits on that transform's world position with z cleared, plus followOffset, times
		// 100, e.g. (1.2, -0.5, 3) with offset (0, 0.3, 0) gives (120, -20, 0).
		if (arrow) {
			(arrow.transform as RectTransform).anchoredPosition3D = masker.GetMaskPosition();

			if (arrow.gameObject.activeInHierarchy) {
				if (currentStep != null) {
					if (currentStep.isMultiCheck || currentStep.isMultiNameCheck) {
						if (currentStep.transformsToCheck.Length == 1) {
							Vector3 pos = currentStep.transformsToCheck[0].position;
							pos.z = 0;

							(arrow.transform as RectTransform).anchoredPosition3D = (pos + currentStep.followOffset) * 100;
						}
					}
				}

				if (IsDrag) {
					arrow.gameObject.SetActive(false);
				}

				if (currentStep == null || currentStep.isNoMask) {
					arrow.gameObject.SetActive(false);
				}
			}

		}

		// NextStep only clears IsShowing when it passes the last step; this branch completes the
		// ending on the next frame by setting IsDone and hiding both indicators.
		if (tutorialStep > tutorialMaxStep && !IsDone) {
			IsShowing = false;

			masker.Hide();

			currentStep = null;

			IsDone = true;

			arrow.gameObject.SetActive(false);

			pointer.gameObject.SetActive(false);

			return;
		}

		if (!IsDone) {
			// Every 0.5 seconds a skippable step's methodNameIf is looked up on TutorialSupporter
			// by reflection and called with one empty string; a true result advances to gotoStep,
			// or to the next step when gotoStep is 0. Exceptions from the call or the bool cast
			// are swallowed.
			if (fTimer <= 0) {

				if (currentStep != null) {
					if (currentStep.isCanSkip) {
						if (currentStep.methodNameIf.Length > 0) {
							MethodInfo method = TutorialSupporter.Instance.GetType().GetMethod(currentStep.methodNameIf);

							try {
								if (method != null) {
									Debug.Log("Try to invoke method " + currentStep.methodNameIf + " to skip step. This is safe work.");

									if ((bool)method.Invoke(TutorialSupporter.Instance, new object[1] { "" })) {
										StartCoroutine(NextStep(null, true, false, currentStep.gotoStep));
									}

									Debug.Log("End invoke method to skip step. This is safe work.");
								}
							} catch {

							}


						}
						
					}
				}

				fTimer = 0.5f;
			} else {
				fTimer -= Time.deltaTime;
			}
		}
	}

	/// <summary>
	/// Only the live instance clears the singleton and drops the scene-change handler.
	/// </summary>
	void OnDestroy() {
		if (bSkipDestroy) {
			return;
		}

		_instance = null;
		SceneManager.activeSceneChanged -= SceneManager_ActiveSceneChanged;
	}

	/// <summary>
	/// Advances only when skipCheck or firststep is set, or when the given transform is the step's
	/// target or a drag endpoint. It bails out early when done, busy, hidden, without a step, on
	/// check or wait steps without skipCheck, and when a follow-until check fails.
	/// </summary>
	public IEnumerator NextStep(Transform transform, bool skipCheck = false, bool firststep = false, int gotoStep = 0) {

		if (IsDone || IsProcessing) {
			yield break;
		}

		IsProcessing = true;
		bPrevIsSkipCheck = false;
		pointer.gameObject.SetActive(false);
		arrow.gameObject.SetActive(false);

		if (!IsShowing) {
			IsProcessing = false;
			masker.Hide();
			yield break;
		}

		// A null current step proceeds only for the first step, so the later condition never
		// dereferences a null step because firststep short-circuits it.
		if (currentStep == null && !firststep) {
			IsProcessing = false;
			masker.Hide();
			yield break;
		}

		if (currentStep != null) {
			if (currentStep.isMultiCheck || currentStep.isMultiNameCheck || currentStep.isWait) {
				if (!skipCheck) {
					IsProcessing = false;
					yield break;
				}
			}
		}

		if (currentStep != null) {
			if (currentStep.isFollowUntil) {
				IsUntilCheckPass = false;

				currentStep.checkBy.Invoke(currentStep.untilValue);

				if (!IsUntilCheckPass) {
					IsProcessing = false;
					yield break;
				}
			}
		}

		if (firststep || skipCheck || currentStep.transformToFollow == transform || (currentStep.isDrag && (currentStep.transformDragFrom == transform || currentStep.transformDragTo == transform))) {

			// Resets the old target's scale on mark-follow steps before moving on.
			if (currentStep != null && currentStep.isMarkFollow) {
				if (currentStep.transformToFollow) {
					currentStep.transformToFollow.localScale = Vector3.one;
				}
			}

			if (pointerSequence != null) {
				pointerSequence.Kill();
			}

			if (currentStep != null) {
				// Stops the previous step's repeating check callback.
				DOTween.Kill("CheckInterval");
			}

			if (currentStep != null && currentStep.trackingEvent != Step.TUTORIALTRACKINGEVENTS.None) {
				ServiceCenter.Instance.AnalyticTracking(currentStep.trackingEvent);
			}

			// gotoStep replaces the increment, e.g. from step 4 with gotoStep 9 the tutorial lands
			// on 9, and the new value is saved straight to player data.
			tutorialStep++;

			if (gotoStep > 0) {
				tutorialStep = gotoStep;
			}

			ServiceCenter.Instance.playerData.tutorialStep = tutorialStep;

			if (tutorialStep > tutorialMaxStep) {
				IsShowing = false;

				masker.Hide();

				IsProcessing = false;
				currentStep = null;

				yield break;
			}

			Step nextStep = TutorialSupporter.Instance.GetStep(tutorialStep);

			if (nextStep == null) {
				bPrevIsSkipCheck = skipCheck;
				currentStep = null;

				masker.Hide();

				yield break;
			}

			// Action steps run without user input: the masker is shown with no target and zero
			// size, the callback fires, an optional timeout passes, the event is tracked and the
			// step advances, repeating until a displayable step or the end is reached.
			while (nextStep.isAction) {
				masker.SetTransformToFollow(null);

				masker.SetMaskSize(Vector2.zero);
				masker.Show();

				nextStep.callback.Invoke();

				if (nextStep.timeout > 0) {
					yield return new WaitForSeconds(nextStep.timeout);
				}

				if (nextStep.trackingEvent != Step.TUTORIALTRACKINGEVENTS.None) {
					ServiceCenter.Instance.AnalyticTracking(nextStep.trackingEvent);
				}

				tutorialStep++;

				ServiceCenter.Instance.playerData.tutorialStep = tutorialStep;

				if (tutorialStep > tutorialMaxStep) {
					IsShowing = false;

					masker.Hide();

					IsProcessing = false;
					currentStep = null;

					yield break;
				}

				nextStep = TutorialSupporter.Instance.GetStep(tutorialStep);

				if (nextStep == null) {
					bPrevIsSkipCheck = skipCheck;
					currentStep = null;

					masker.Hide();

					yield break;
				}
			}

			currentStep = nextStep;

			tutorialStepDesc = currentStep.description;

			if (currentStep.timeout > 0) {
				// The timer records the step number, so it does nothing if the user has advanced
				// before it fires.
				StartCoroutine(TimeoutSkip(tutorialStep, currentStep.timeout, currentStep.transformToFollow));
			}

			if (currentStep.isDrag) {

				if (currentStep.transformDragFrom && currentStep.transformDragTo && pointer) {
					// Each loop recomputes both endpoints, so moving targets are followed, then
					// moves the hand for 1 second and hides it. The loop repeats every 1 +
					// dragInterval seconds, so the hand stays hidden for dragInterval seconds
					// between moves.
					pointerSequence = DOTween.Sequence()
					.AppendCallback(() => {
						Vector3 dragFrom = currentStep.transformDragFrom.position;

						if (currentStep.isNotUI) {
							dragFrom = tutorialCamera.WorldToScreenPoint(dragFrom);
						} else {
							Vector3[] rectcorners = new Vector3[4];
							(currentStep.transformDragFrom as RectTransform).GetWorldCorners(rectcorners);

							// For UI elements the center comes from the world corners
							// (bottom-left, top-left, top-right, bottom-right): x between the top
							// corners, y between the left corners, e.g. x 100–300 and y 50–150
							// give (200, 100).
							Vector3 middlepoint = new Vector3((rectcorners[1].x + rectcorners[2].x) * .5f, (rectcorners[0].y + rectcorners[1].y) * .5f);

							dragFrom = tutorialCamera.WorldToScreenPoint(middlepoint);
						}

						Vector3 dragTo = currentStep.transformDragTo.position;

						if (currentStep.isNotUI) {
							dragTo = tutorialCamera.WorldToScreenPoint(dragTo);
						} else {
							Vector3[] rectcorners = new Vector3[4];
							
							(currentStep.transformDragTo as RectTransform).GetWorldCorners(rectcorners);

							Vector3 middlepoint = new Vector3((rectcorners[1].x + rectcorners[2].x) * .5f, (rectcorners[0].y + rectcorners[1].y) * .5f);
							
							dragTo = tutorialCamera.WorldToScreenPoint(middlepoint);
						}

						pointer.gameObject.SetActive(true);

						pointer.position = dragFrom;
						pointer.DOMove(dragTo, 1).OnComplete(() => { pointer.gameObject.SetActive(false); });
					}).AppendCallback(() => { }).AppendInterval(1 + currentStep.dragInterval).SetLoops(-1);
				}

			} else {
				if (pointer) {
					if (pointerSequence != null) {
						pointerSequence.Kill();
					}

					pointer.gameObject.SetActive(false);
				}
			}

			int counter = 0;

			// When the step names a target but has none yet, waits up to three fixed updates for
			// transformToFollow to be filled in.
			while (currentStep.transformToFollow == null && currentStep.nameToFind.Length > 0) {
				yield return new WaitForFixedUpdate();

				counter++;

				if (counter == 3) {
					break;
				}
			}

			if (currentStep.transformToFollow) {
				masker.SetTransformToFollow(currentStep.transformToFollow);

				masker.followOffset = currentStep.followOffset;

				// Size comes from sizeDelta for UI, or from sprite bounds times 100 for sprites,
				// and is read once more after a fixed update if still zero.
				Vector2 sizeToChange = Vector2.zero;

				RectTransform rt = currentStep.transformToFollow.GetComponent<RectTransform>();

				if (rt != null) {
					sizeToChange = rt.sizeDelta;
				} else {
					sizeToChange = currentStep.transformToFollow.GetComponent<SpriteRenderer>().sprite.bounds.size * 100;
				}

				if (sizeToChange.magnitude < Mathf.Epsilon) {
					yield return new WaitForFixedUpdate();

					if (rt != null) {
						sizeToChange = rt.sizeDelta;
					} else {
						sizeToChange = currentStep.transformToFollow.GetComponent<SpriteRenderer>().sprite.bounds.size * 100;
					}

				}

				// Squares the hole to the smaller side, e.g. (200, 80) becomes (80, 80) with a
				// round clickable radius of 40.
				if (sizeToChange.x > sizeToChange.y) {
					sizeToChange.x = sizeToChange.y;
				} else {
					sizeToChange.y = sizeToChange.x;
				}

				masker.SetClickableScale(1);
				masker.SetMaskSize(sizeToChange);

				masker.SetRoundClickableRadius(sizeToChange.x * 0.5f);

				if (!currentStep.isNoMask) {
					masker.Show();
				} else {
					masker.Hide();
				}

				// The arrow appears after 0.5 seconds only if the hand is not visible; the
				// callback rechecks IsDrag because the step may have changed by then.
				if (arrow && !currentStep.isNoMask) {
					if (!pointer || (pointer && !pointer.gameObject.activeInHierarchy)) {
						DOTween.Sequence()
							.AppendInterval(0.5f)
							.AppendCallback(() => {
								if (!IsDrag) {
									arrow.gameObject.SetActive(true);
								}
							});
					}
				}
			} else {
				// With no target the whole screen is covered, unless the step has no mask.
				if (!currentStep.isNoMask) {
					masker.ShowCoverScreen();
				} else {
					masker.Hide();
				}

				if (arrow) {
					arrow.gameObject.SetActive(false);
				}
			}

			if (currentStep.isMultiCheck || currentStep.isMultiNameCheck) {
				if (currentStep.isMarkCheckPoint) {
					counter = 0;

					// Waits up to three fixed updates for the checkpoint transforms to be filled
					// in when names are given; the arrow is only used for a single checkpoint,
					// matching its placement in Update.
					while (currentStep.transformsToCheck.Length == 0 && currentStep.namesToCheck.Length != 0) {
						yield return new WaitForFixedUpdate();

						counter++;

						if (counter == 3) {
							break;
						}
					}

					if (arrow && !currentStep.isNoMask) {
						if (currentStep.transformsToCheck.Length == 1) {
							if (!pointer || (pointer && !pointer.gameObject.activeInHierarchy)) {
								DOTween.Sequence()
								.AppendInterval(0.5f)
								.AppendCallback(() => {
									if (!IsDrag) {
										arrow.gameObject.SetActive(true);
									}
								});
							}
						}
					}
				}

				// The step's callback repeats every checkInterval seconds under the id
				// "CheckInterval", which is killed first so only one such loop exists, and killed
				// again when the step advances.
				if (currentStep.checkInterval > 0) {
					DOTween.Kill("CheckInterval");

					DG.Tweening.Sequence sequence = DOTween.Sequence()
					.AppendInterval(currentStep.checkInterval)
					.AppendCallback(() => {
						currentStep.checkIntervalCallback.Invoke();
					}).SetLoops(-1);

					sequence.SetId("CheckInterval");
				}
			}

			// A second opening for the allowed-move object is sized the same way, but only while
			// the masker is showing; otherwise the second target is cleared.
			if (currentStep.transformAllowMove != null) {
				if (masker.IsShowing()) {

					masker.SetSecondTransformToFollow(currentStep.transformAllowMove);

					Vector2 sizeToChange = Vector2.zero;

					RectTransform rt = currentStep.transformAllowMove.GetComponent<RectTransform>();

					if (rt != null) {
						sizeToChange = rt.sizeDelta;
					} else {
						sizeToChange = currentStep.transformAllowMove.GetComponent<SpriteRenderer>().sprite.bounds.size * 100;
					}

					if (sizeToChange.magnitude < Mathf.Epsilon) {
						yield return new WaitForFixedUpdate();

						if (rt != null) {
							sizeToChange = rt.sizeDelta;
						} else {
							sizeToChange = currentStep.transformAllowMove.GetComponent<SpriteRenderer>().sprite.bounds.size * 100;
						}

					}

					if (sizeToChange.x > sizeToChange.y) {
						sizeToChange.x = sizeToChange.y;
					} else {
						sizeToChange.y = sizeToChange.x;
					}

					masker.SetSecondClickableScale(1);
					masker.SetSecondMaskSize(sizeToChange);

					masker.SetSecondRoundClickableRadius(sizeToChange.x * 0.5f);

				}
			} else {
				masker.SetSecondTransformToFollow(null);
			}

			IsShowing = true;
		}

		IsProcessing = false;
	}

	/// <summary>
	/// Example: step 5 with timeout 3 advances with skipCheck after 3 seconds only if tutorialStep
	/// is still 5.
	/// </summary>
	IEnumerator TimeoutSkip(int step, float timeout, Transform transform) {
		yield return new WaitForSeconds(timeout);

		if (step == tutorialStep) {
			StartCoroutine(NextStep(transform, true));
		}
	}

	/// <summary>
	/// Redraws the step in tutorialStep without advancing it, unlike NextStep, and never writes
	/// player data. It does not check IsDone or IsProcessing, and waits one frame before looking up
	/// the step.
	/// </summary>
	public IEnumerator ShowCurrentStep() {
		IsProcessing = true;
		bPrevIsSkipCheck = false;
		pointer.gameObject.SetActive(false);
		arrow.gameObject.SetActive(false);

		if (!IsShowing) {
			IsProcessing = false;
			yield break;
		}

		yield return null;

		if (pointerSequence != null) {
			pointerSequence.Kill();
		}

		Step nextStep = TutorialSupporter.Instance.GetStep(tutorialStep);

		if (nextStep == null) {
			IsProcessing = false;
			currentStep = null;

			masker.Hide();
			yield break;
		}

		// A step can name another step to resume from, e.g. a saved step 7 with restartStep 5
		// shows step 5.
		if(nextStep.restartStep != tutorialStep) {
			tutorialStep = nextStep.restartStep;
			nextStep = TutorialSupporter.Instance.GetStep(tutorialStep);
			if (nextStep == null) {
				IsProcessing = false;
				currentStep = null;

				masker.Hide();
				yield break;
			}
		}

		// Runs pending action steps just as in NextStep, but the advanced step number is not saved
		// to player data.
		while (nextStep.isAction) {
			masker.SetTransformToFollow(null);

			masker.SetMaskSize(Vector2.zero);
			masker.Show();

			nextStep.callback.Invoke();

			if (nextStep.timeout > 0) {
				yield return new WaitForSeconds(nextStep.timeout);
			}

			if (nextStep.trackingEvent != Step.TUTORIALTRACKINGEVENTS.None) {
				ServiceCenter.Instance.AnalyticTracking(nextStep.trackingEvent);
			}

			tutorialStep++;

			if (tutorialStep > tutorialMaxStep) {
				IsShowing = false;

				masker.Hide();

				IsProcessing = false;

				yield break;
			}

			nextStep = TutorialSupporter.Instance.GetStep(tutorialStep);

			if (nextStep == null) {
				IsProcessing = false;
				currentStep = null;

				masker.Hide();

				yield break;
			}
		}

		currentStep = nextStep;
		tutorialStepDesc = currentStep.description;

		if (currentStep.timeout > 0) {
			StartCoroutine(TimeoutSkip(tutorialStep, currentStep.timeout, currentStep.transformToFollow));
		}

		// From here on, the pointer, mask, arrow, checkpoint and second-opening setup repeats
		// NextStep's steps for the current step.
		if (currentStep.isDrag) {

			if (currentStep.transformDragFrom && currentStep.transformDragTo && pointer) {
				pointerSequence = DOTween.Sequence()
				.AppendCallback(() => {
					Vector3 dragFrom = currentStep.transformDragFrom.position;

					if (currentStep.isNotUI) {
						dragFrom = tutorialCamera.WorldToScreenPoint(dragFrom);
					} else {
						Vector3[] rectcorners = new Vector3[4];

						(currentStep.transformDragFrom as RectTransform).GetWorldCorners(rectcorners);

						Vector3 middlepoint = new Vector3((rectcorners[1].x + rectcorners[2].x) * .5f, (rectcorners[0].y + rectcorners[1].y) * .5f);

						dragFrom = tutorialCamera.WorldToScreenPoint(middlepoint);
					}

					Vector3 dragTo = currentStep.transformDragTo.position;

					if (currentStep.isNotUI) {
						dragTo = tutorialCamera.WorldToScreenPoint(dragTo);
					} else {
						Vector3[] rectcorners = new Vector3[4];

						(currentStep.transformDragTo as RectTransform).GetWorldCorners(rectcorners);

						Vector3 middlepoint = new Vector3((rectcorners[1].x + rectcorners[2].x) * .5f, (rectcorners[0].y + rectcorners[1].y) * .5f);

						dragTo = tutorialCamera.WorldToScreenPoint(middlepoint);
					}

					pointer.gameObject.SetActive(true);

					pointer.position = dragFrom;
					pointer.DOMove(dragTo, 1).OnComplete(() => { pointer.gameObject.SetActive(false); });
				}).AppendCallback(() => { }).AppendInterval(1 + currentStep.dragInterval).SetLoops(-1);
			}

		} else {
			if (pointer) {
				if (pointerSequence != null) {
					pointerSequence.Kill();
				}

				pointer.gameObject.SetActive(false);
			}
		}

		int counter = 0;

		while (currentStep.transformToFollow == null && currentStep.nameToFind.Length > 0) {
			yield return new WaitForFixedUpdate();

			counter++;

			if (counter == 3) {
				break;
			}
		}

		if (currentStep.transformToFollow) {
			masker.SetTransformToFollow(currentStep.transformToFollow);

			masker.followOffset = currentStep.followOffset;

			Vector2 sizeToChange = Vector2.zero;

			RectTransform rt = currentStep.transformToFollow.GetComponent<RectTransform>();

			if (rt != null) {
				sizeToChange = rt.sizeDelta;
			} else {
				sizeToChange = currentStep.transformToFollow.GetComponent<SpriteRenderer>().sprite.bounds.size * 100;
			}

			if (sizeToChange.magnitude < Mathf.Epsilon) {
				yield return new WaitForFixedUpdate();

				if (rt != null) {
					sizeToChange = rt.sizeDelta;
				} else {
					sizeToChange = currentStep.transformToFollow.GetComponent<SpriteRenderer>().sprite.bounds.size * 100;
				}

			}

			if (sizeToChange.x > sizeToChange.y) {
				sizeToChange.x = sizeToChange.y;
			} else {
				sizeToChange.y = sizeToChange.x;
			}

			masker.SetClickableScale(1);
			masker.SetMaskSize(sizeToChange);

			masker.SetRoundClickableRadius(sizeToChange.x * 0.5f);

			if (!currentStep.isNoMask) {
				masker.Show();
			} else {
				masker.Hide();
			}

			if (arrow && !currentStep.isNoMask) {
				if (!pointer || (pointer && !pointer.gameObject.activeInHierarchy)) {
					DOTween.Sequence()
						.AppendInterval(0.5f)
						.AppendCallback(() => {
							if (!IsDrag) {
								arrow.gameObject.SetActive(true);
							}
						});
				}
			}
		} else {
			if (!currentStep.isNoMask) {
				masker.ShowCoverScreen();
			} else {
				masker.Hide();
			}

			if (arrow) {
				arrow.gameObject.SetActive(false);
			}
		}

		if (currentStep.isMultiCheck || currentStep.isMultiNameCheck) {
			if (currentStep.isMarkCheckPoint) {
				counter = 0;

				while (currentStep.transformsToCheck.Length == 0 && currentStep.namesToCheck.Length != 0) {
					yield return new WaitForFixedUpdate();

					counter++;

					if (counter == 3) {
						break;
					}
				}

				if (arrow && !currentStep.isNoMask) {
					if (currentStep.transformsToCheck.Length == 1) {
						if (!pointer || (pointer && !pointer.gameObject.activeInHierarchy)) {
							DOTween.Sequence()
							.AppendInterval(0.5f)
							.AppendCallback(() => {
								if (!IsDrag) {
									arrow.gameObject.SetActive(true);
								}
							});
						}
					}
				}
			}

			if (currentStep.checkInterval > 0) {
				DOTween.Kill("CheckInterval");

				DG.Tweening.Sequence sequence = DOTween.Sequence()
				.AppendInterval(currentStep.checkInterval)
				.AppendCallback(() => {
					currentStep.checkIntervalCallback.Invoke();
				}).SetLoops(-1);

				sequence.SetId("CheckInterval");
			}
		}

		if (currentStep.transformAllowMove != null) {
			if (masker.IsShowing()) {

				masker.SetSecondTransformToFollow(currentStep.transformAllowMove);

				Vector2 sizeToChange = Vector2.zero;

				RectTransform rt = currentStep.transformAllowMove.GetComponent<RectTransform>();

				if (rt != null) {
					sizeToChange = rt.sizeDelta;
				} else {
					sizeToChange = currentStep.transformAllowMove.GetComponent<SpriteRenderer>().sprite.bounds.size * 100;
				}

				if (sizeToChange.magnitude < Mathf.Epsilon) {
					yield return new WaitForFixedUpdate();

					if (rt != null) {
						sizeToChange = rt.sizeDelta;
					} else {
						sizeToChange = currentStep.transformAllowMove.GetComponent<SpriteRenderer>().sprite.bounds.size * 100;
					}

				}

				if (sizeToChange.x > sizeToChange.y) {
					sizeToChange.x = sizeToChange.y;
				} else {
					sizeToChange.y = sizeToChange.x;
				}

				masker.SetSecondClickableScale(1);
				masker.SetSecondMaskSize(sizeToChange);

				masker.SetSecondRoundClickableRadius(sizeToChange.x * 0.5f);

			}
		} else {
			masker.SetSecondTransformToFollow(null);
		}

		IsShowing = true;
		IsProcessing = false;
	}

	public Transform GetCurrentStepTransform() {
		if (currentStep != null) {
			return currentStep.transformToFollow;
		}

		return null;
	}

	public Transform GetCurrentStepAllowMoveTransform() {
		if (currentStep != null) {
			return currentStep.transformAllowMove;
		}

		return null;
	}

	public Transform[] GetCurrentStepCheckpoints() {

		if (currentStep != null) {
			return currentStep.transformsToCheck;
		}

		return null;
	}

	/// <summary>
	/// Walks up each checkpoint's parent chain and returns true if any checkpoint or ancestor has
	/// the given name; e.g. with checkpoint "Slot" under "Panel", "Panel" gives true.
	/// </summary>
	public bool CheckCheckPoint(string itemName) {
		for (int i = 0; i < checkpoints.Count; i++) {
			Transform parent = checkpoints[i];

			while (parent.name != itemName) {
				parent = parent.parent;

				if (parent == null) {
					break;
				}
			}

			if (parent != null) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// For an ANY check, the first matching transform advances the step. For an ALL check, matches
	/// are collected once each, e.g. hits A, A, B count 2, and a hit on C then makes 3 of 3 and
	/// advances. The list is cleared whenever either check advances the step.
	/// </summary>
	public void CheckPoint(Transform transform) {
		if (currentStep == null) {
			return;
		}

		if (currentStep.isMultiCheck || currentStep.isMultiNameCheck) {
			for (int i = 0; i < currentStep.transformsToCheck.Length; i++) {
				if (currentStep.transformsToCheck[i] == transform) {
					if (currentStep.checkType == Step.CheckType.ALL) {
						if (!checkpoints.Contains(transform)) {
							checkpoints.Add(transform);
						}
					} else if (currentStep.checkType == Step.CheckType.ANY) {
						StartCoroutine(NextStep(transform, true));

						checkpoints.Clear();

						return;
					}

					break;
				}
			}
		}

		// This count test runs even when the transform matched nothing in the list.
		if (currentStep.transformsToCheck.Length > 0 && currentStep.transformsToCheck.Length == checkpoints.Count) {
			StartCoroutine(NextStep(transform, true));

			checkpoints.Clear();
		}
	}

	/// <summary>
	/// Lets other objects start NextStep on this component.
	/// </summary>
	public void NextStepMySelf(Transform transform, bool skipCheck = false, bool firstStep = false, int gotoStep = 0) {
		StartCoroutine(NextStep(transform, skipCheck, firstStep, gotoStep));
	}

	/// <summary>
	/// Starts NextStep without skipCheck, so the step advances only when the transform is the
	/// target or a drag endpoint, and never on check or wait steps.
	/// </summary>
	public void EndDrag(Transform transform) {
		StartCoroutine(NextStep(transform));
	}

	/// <summary>
	/// Redraws the saved step in the new scene, unless the tutorial has already passed its last
	/// step.
	/// </summary>
	private void SceneManager_ActiveSceneChanged(Scene arg0, Scene arg1) {
		Debug.Log("Scene Changed");

		if (tutorialStep > tutorialMaxStep) {
			IsShowing = false;

			masker.Hide();

			IsProcessing = false;

			return;
		}

		StartCoroutine(ShowCurrentStep());
	}


}
