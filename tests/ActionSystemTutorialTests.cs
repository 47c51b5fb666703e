/*
 * Tests the tutorial overlay. Overlay builds a TutorialHelperManager with its canvas, fader, mask,
 * container and input blocker set through reflection, and waits for it to initialize. The tests
 * drive the overlay either through action sequences run by the ActionManager or by calling the
 * helper's methods directly. The overlay's parts are kept in fields so that assertions can check
 * the fader's alpha and material, the container's children and the canvas's active state. Buttons
 * that a step waits for are found by the global name given on their NamedObject.
 */
using System.Collections.Generic;
using AM.ActionSystem;
using AM.CameraSystem;
using AM.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class ActionSystemTutorialTests : GameObjectsTest
	{
		readonly List<string> m_log = new List<string>();
		/// <summary>
		/// Filled by Overlay so the tests can inspect what the helper did to each part.
		/// </summary>
		Canvas m_canvas;
		CanvasGroup m_fader;
		CanvasGroup m_container;
		Button m_blocker;
		Material m_maskMaterial;

		/// <summary>The tutorial overlay as its prefab holds it: a canvas with the fader (and its alpha mask), the lifted elements' container and the input blocker; the main camera places elements.</summary>
		TutorialHelperManager Overlay()
		{
			// The main camera is a GameCamera of the Main type, switched on before the helper
			// wakes.
			var camera = Inactive("Main camera");
			Set(camera.AddComponent<GameCamera>(), "m_cameraType", AMCameraType.Main);
			camera.SetActive(true);

			// The root stays inactive until every serialized field is set, then wakes the helper
			// with them.
			var root = Inactive("Tutorial helper");
			m_canvas = Child("Canvas", root.transform, true).AddComponent<Canvas>();
			var fader = Child("Fader", m_canvas.transform, true);
			fader.AddComponent<Image>();
			m_fader = fader.AddComponent<CanvasGroup>();
			var mask = Child("Mask", fader.transform, true).AddComponent<ToJ.Mask>();
			m_container = Child("External elements", m_canvas.transform, true).AddComponent<CanvasGroup>();
			m_blocker = Child("Input blocker", m_canvas.transform, true).AddComponent<Button>();
			// A material of its own, so a test can check by identity that the fader's image takes
			// it when the mask is on.
			m_maskMaterial = new Material(Shader.Find("UI/AlphaMask"));
			var helper = root.AddComponent<TutorialHelperManager>();
			Set(helper, "m_mainCanvas", m_canvas);
			Set(helper, "m_inputBlocker", m_blocker);
			Set(helper, "m_fader", m_fader);
			Set(helper, "m_alphaMask", mask);
			// A blank 64 by 64 sprite with its pivot at the center serves as the default mask.
			Set(helper, "m_defaultMask", Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(32, 32)));
			Set(helper, "m_alphaMaskMaterial", m_maskMaterial);
			Set(helper, "m_externalElementsContainer", m_container);
			root.SetActive(true);
			Assert.True(RunUntil(() => TutorialHelperManager.Initialized));
			return helper;
		}

		static Button NamedButton(string globalName, Transform parent)
		{
			// Inactive until the NamedObject's m_globalName is set, so the object wakes under that
			// name and a step can find the button by it.
			var go = Inactive(globalName, parent, true);
			var button = go.AddComponent<Button>();
			Set(go.AddComponent<NamedObject>(), "m_globalName", globalName);
			go.SetActive(true);
			return button;
		}

		[Fact]
		public void TutorialSequence_DimsTheScreen_LiftsTheNamedButtonAboveIt_WaitsForItsClick_ThenPutsItBack()
		{
			var helper = Overlay();
			var hud = new GameObject("HUD", typeof(RectTransform));
			var shop = NamedButton("HUD/Shop", hud.transform);
			// A known position, checked again after the button returns to the HUD.
			shop.transform.position = new Vector3(3, 4, 0);
			shop.onClick.AddListener(() => m_log.Add("shop opened"));

			var sequence = Sequence("Shop tutorial", ActionSequence.Type.Tutorial);
			var dim = Step<ActionStepTutorialFader>(sequence, "dim");
			// Set turns the int 1 into this field's enum value, as it does for m_operation below.
			Set(dim, "m_maskMode", 1);
			Set(dim, "m_maskTargetObject", shop.gameObject);
			var waitForShop = Step<ActionStepWaitForNamedButton>(sequence, "wait for the shop");
			Set(waitForShop, "m_objGlobalName", "HUD/Shop");
			Set(Step<ActionStepTutorialExternalElement>(sequence, "put back"), "m_operation", 1);
			Set(Step<ActionStepTutorialFader>(sequence, "undim"), "m_operation", 1);
			LogStep(sequence, m_log, "done");
			sequence.gameObject.SetActive(true);

			var manager = Manager();
			manager.CallAction(sequence);
			Assert.True(RunUntil(() => waitForShop.IsRunning));
			// The extra frames let the fader settle before its alpha is checked to three decimal
			// places.
			EngineLoop.RunFrames(15);
			Assert.True(helper.FaderActive);
			Assert.Equal(0.5f, m_fader.alpha, 3);
			Assert.True(helper.MaskActive);
			Assert.Same(m_maskMaterial, m_fader.GetComponent<Image>().material);
			// The shop button has been moved under the external elements container.
			Assert.Same(m_container.transform, shop.transform.parent);
			Assert.Same(sequence, manager.PlayingSequence);
			Assert.Empty(m_log);

			// The click both runs the button's own listener and ends the wait, so "shop opened" is
			// logged before "done".
			Click(shop);
			Assert.True(RunUntil(() => sequence.SequenceState == ActionSequence.State.Finished, 60));
			Assert.Equal(new[] { "shop opened", "done" }, m_log);
			// After the remaining steps, the button is back under the HUD at its old position and
			// still active, and the canvas is hidden.
			Assert.Same(hud.transform, shop.transform.parent);
			Assert.Equal(new Vector3(3, 4, 0), shop.transform.position);
			Assert.True(shop.gameObject.activeSelf);
			Assert.False(helper.FaderActive);
			Assert.False(m_canvas.gameObject.activeSelf);
			Assert.Null(manager.PlayingSequence);
		}

		[Fact]
		public void WaitForNamedButton_WithNoNameSet_FinishesAtOnce()
		{
			Overlay();
			var sequence = Sequence("Nothing to press");
			// No m_objGlobalName is set, so the step has no button to wait for and the sequence
			// reaches "done" straight away.
			Step<ActionStepWaitForNamedButton>(sequence, "wait for no button");
			LogStep(sequence, m_log, "done");
			sequence.gameObject.SetActive(true);

			Manager().CallAction(sequence);
			Assert.True(RunUntil(() => sequence.SequenceState == ActionSequence.State.Finished, 30));
			Assert.Equal(new[] { "done" }, m_log);
		}

		[Fact]
		public void InputBlockerSteps_HoldTheSequenceUntilTheBlockerIsTapped_TheCanvasShowsWhileBlockerOrFaderNeedsIt()
		{
			var helper = Overlay();
			var sequence = Sequence("Tap anywhere");
			Step<ActionStepTutorialInputBlocker>(sequence, "block");
			var waitForTap = Step<ActionStepWaitForTutorialInputBlockerClick>(sequence, "wait for a tap");
			Set(Step<ActionStepTutorialInputBlocker>(sequence, "unblock"), "m_operation", 1);
			sequence.gameObject.SetActive(true);

			Manager().CallAction(sequence);
			Assert.True(RunUntil(() => waitForTap.IsRunning));
			Assert.True(m_canvas.gameObject.activeSelf);
			Assert.True(helper.InputBlockerActive);
			Assert.False(helper.FaderActive);

			// The fader is turned on before the tap, so the canvas still has a reason to stay
			// shown once the blocker is released.
			helper.SetFaderActive(true, false);
			Click(m_blocker);
			Assert.True(RunUntil(() => sequence.SequenceState == ActionSequence.State.Finished, 30));
			Assert.False(helper.InputBlockerActive);
			Assert.True(m_canvas.gameObject.activeSelf);

			// A fade-out cut short by showing the fader again never hides it afterwards.
			helper.SetFaderActive(false);
			EngineLoop.RunFrames(3);
			helper.SetFaderActive(true);
			// Thirty frames later, the interrupted fade-out has still not hidden the fader.
			EngineLoop.RunFrames(30);
			Assert.True(helper.FaderActive);
			// A fade-out left to finish turns the fader off. With neither fader nor blocker
			// needing it, the canvas goes inactive.
			helper.SetFaderActive(false);
			EngineLoop.RunFrames(30);
			Assert.False(helper.FaderActive);
			Assert.False(m_canvas.gameObject.activeSelf);
		}

		[Fact]
		public void ClearExternalElements_PutsMovedOnesBack_SwitchesOffWhatItSwitchedOn_AndDestroysCopies()
		{
			var helper = Overlay();
			var panel = new GameObject("Quest panel", typeof(RectTransform));
			var hint = Inactive("Hint", panel.transform, true);
			var reward = Child("Reward", panel.transform, true);
			reward.transform.position = new Vector3(1, 2, 0);

			// Move puts the hint itself under the container and switches it on. The returned
			// transform is the hint's own.
			var lifted = helper.AddExternalElement((RectTransform)hint.transform, Vector3.zero, true, TutorialHelperManager.ExternalElementAddType.Move);
			// Instantiate leaves the reward in its panel and puts a new copy under the container.
			var copy = helper.AddExternalElement((RectTransform)reward.transform, reward.transform.position, false, TutorialHelperManager.ExternalElementAddType.Instantiate);
			Assert.Same(hint.transform, lifted);
			Assert.True(hint.activeSelf);
			Assert.Same(m_container.transform, hint.transform.parent);
			Assert.NotSame(reward.transform, copy);
			Assert.Same(m_container.transform, copy.parent);
			Assert.Same(panel.transform, reward.transform.parent);

			// Clearing puts the hint back under the panel, switches it off again and destroys the
			// copy. The frame that follows lets Unity carry out the deferred destruction before
			// the checks.
			helper.ClearExternalElements();
			EngineLoop.RunFrames(1);
			Assert.Same(panel.transform, hint.transform.parent);
			Assert.False(hint.activeSelf);
			// A destroyed Unity object compares as false, while the original reward is still
			// alive.
			Assert.False(copy);
			Assert.True(reward);
			Assert.Equal(0, m_container.transform.childCount);
		}
	}
}
