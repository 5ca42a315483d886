/*
 * Shows the farm tutorial's current instruction on a local farm and keeps the saved tutorial step
 * in line with it. Start either destroys the panel (remote farm, no tutorial in progress, or the
 * ShowTutorial setting off) or builds a FarmTutorial from the saved step and hooks its events.
 * Update then drives the tutorial each frame. When a step completes, the next step is written to
 * the local farm header and the animation, typewriter and sound replay. Plain progress only
 * rewrites the label. Completion or a skip stores TutorialComplete and destroys the panel.
 */
using Logic.Farm;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;

internal class FarmTutorialPanel : MonoBehaviour {

	public TextMeshProUGUI TutorialLabel;

	public ClipGroup ChangeTutorialSfx;

	private Animation anim;
	private TMProTypewriter typewriter;
	private CanvasGroup canvasGroup;

	private FarmTutorial tutorial;

	private void Start() {
		if (!StageScript.Instance.FarmData.IsLocal) {
			Destroy(gameObject);
			return;
		}

		// If not tutorial, or the Tutorial setting is off, don't show tutorial.
		if (!StageScript.Instance.FarmData.LocalFarmHeader.TutorialInProgress || !Config.GameConfig.GameConfigSection.ShowTutorial) {
			Destroy(gameObject);
			return;
		}

		StageScript.Instance.OnSkipTutorial += OnSkipTutorial;

		tutorial = new FarmTutorial(StageScript.Instance.FarmData.LocalFarmHeader.TutorialStep);

		canvasGroup = GetComponent<CanvasGroup>();

		anim = GetComponentInChildren<Animation>();
		if(anim != null) {
			anim.Play();
		}

		typewriter = TutorialLabel.GetComponent<TMProTypewriter>();

		// The tutorial's event handlers are hooked only after this first update, so events it
		// raises are not handled here.
		tutorial.Update();
		updateLabel(tutorial.GetText());

		triggerFX();
		tutorial.OnTutorialComplete += Tutorial_OnTutorialComplete;
		tutorial.OnStepComplete += Tutorial_OnStepComplete;
		tutorial.OnStepProgress += Tutorial_OnStepProgress;
	}

	private void updateLabel(string text) {
		TutorialLabel.text = text;
		typewriter.Reset();
	}

	private void triggerFX() {
		if(anim != null) {
			anim.Play();
		}

		if(typewriter != null) {
			typewriter.Play();
		}

		if(ChangeTutorialSfx != null) {
			AudioUtils.PlaySound(ChangeTutorialSfx);
		}
	}

	private void Tutorial_OnStepProgress(FarmTutorial.TutorialSteps step) {
		updateLabel(tutorial.GetText());
	}

	private void Tutorial_OnStepComplete(FarmTutorial.TutorialSteps nextStep) {
		// Saving the step here lets a later panel resume from it, since Start builds the tutorial
		// from this stored step.
		StageScript.Instance.FarmData.LocalFarmHeader.SetTutorialStep(nextStep);
		updateLabel(tutorial.GetText());
		triggerFX();
	}

	private void OnSkipTutorial() {
		tutorial.Skip();
		StageScript.Instance.FarmData.LocalFarmHeader.SetTutorialStep(FarmTutorial.TutorialSteps.TutorialComplete);
		Destroy(gameObject);
	}

	private void Tutorial_OnTutorialComplete() {
		StageScript.Instance.FarmData.LocalFarmHeader.SetTutorialStep(FarmTutorial.TutorialSteps.TutorialComplete);
		Destroy(gameObject);
	}


	// A panel destroyed by a skip or the tutorial's end must not take a later skip.
	private void OnDestroy() {
		if (StageScript.Instance != null) {
			StageScript.Instance.OnSkipTutorial -= OnSkipTutorial;
		}
	}

	private void Update() {
		// Destroy in Start only takes effect at the end of the frame, whose Update still comes.
		if (tutorial == null) {
			return;
		}
		tutorial.Update();
		// An empty instruction hides the whole panel through its alpha instead of disabling it.
		canvasGroup.alpha = string.IsNullOrEmpty(TutorialLabel.text) ? 0 : 1;
	}
}
