/*
 * Runs the roulette lamp animations as coroutines on the RouletteController, one at a time.
 * SwitchMode stops the current sequence and starts the one for the new mode, or for RewardInitial
 * paints a fixed state at once. As they are stepped each frame, the wings, snake and clock helpers
 * write Lighting values into the controller's Lamps or SegmentsLamps. While enabled, the rotation
 * helper also repaints Lamps on RotationChanged. Init must run before SwitchMode, since it sets
 * the controller and the rotation helper.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;

public class RouletteLightingController : IDisposable
{
	public RouletteController RouletteController { get; private set; }

	Roulette.Lighting currentMode;

	Coroutine sequence;
	RouletteLightingRotation lightingRotation;

	public const float SnakeRewardStepTime = 0.05f;

	/// <summary>
	/// Indices into RouletteController.Lamps where the wing sweeps start and stop.
	/// </summary>
	const int WingsBL = 12; // metadata Lamp Bottom Left
	const int WingsTL = 11; // metadata Lamp Top Left
	const int WingsTR = 0; // metadata Lamp Top Right
	const int WingsBR = 23; // metadata Lamp Bottom Right

	public void Init(RouletteController roulette)
	{
		lightingRotation = new RouletteLightingRotation().Init(this);

		this.RouletteController = roulette;
		this.RouletteController.RotationChanged += OnRotationChanged;
	}

	IEnumerator CoInitial()
	{
		//# initial:
		foreach (var s in RouletteController.SegmentsLamps)
			s.Lighting = 0;

		// Loops until Clear stops the coroutine: wing sweeps, blinks, light and dark snakes, then
		// clock rotations both ways.
		while (true)
		{
			SetupLamps(Roulette.Brightness.Off);

			var lightingWings1 = new RouletteLightingWings().Init(this);
			var lightingWings2 = new RouletteLightingWings().Init(this);

			lightingWings1.Reset(WingsTL, WingsTR, Roulette.Direction.Clockwise, 1);
			lightingWings2.Reset(WingsBL, WingsBR, Roulette.Direction.CounterClockwise, 1);


			// Only the first sweep is checked here; the second is stepped in the same frames.
			while (lightingWings1.IsInProgress())
			{
				lightingWings1.OnFrameUpdate(Time.deltaTime);
				lightingWings2.OnFrameUpdate(Time.deltaTime);
				yield return null;
			}

			yield return new WaitForSeconds(SnakeRewardStepTime);

			// Same paths in reverse with target 0, switching the swept lamps back off.
			lightingWings1.Reset(WingsTR, WingsTL, Roulette.Direction.CounterClockwise, 0);
			lightingWings2.Reset(WingsBR, WingsBL, Roulette.Direction.Clockwise, 0);
			while (lightingWings1.IsInProgress())
			{
				lightingWings1.OnFrameUpdate(Time.deltaTime);
				lightingWings2.OnFrameUpdate(Time.deltaTime);
				yield return null;
			}

			yield return new WaitForSeconds(SnakeRewardStepTime);


			yield return BlinkFullHalfFull();

			var lightingSnake = new RouletteLightingSnake();
			// Both snakes start at lamp 0, grow by one lamp every four 0.03 s steps, and finish
			// once they cover every lamp.
			lightingSnake.Init(RouletteController.Lamps);

			//// Show light snake
			lightingSnake.Reset(0, RouletteLightingSnake.Mode.LightSnake,
				0.03f, Roulette.Direction.CounterClockwise, 4);

			while (lightingSnake.IsInProgress())
			{
				lightingSnake.OnFrameUpdate(Time.deltaTime);
				yield return null;
			}

			//// Show dark snake

			lightingSnake.Reset(0, RouletteLightingSnake.Mode.DarkSnake,
				0.03f, Roulette.Direction.CounterClockwise, 4);

			while (lightingSnake.IsInProgress())
			{
				lightingSnake.OnFrameUpdate(Time.deltaTime);
				yield return null;
			}

			yield return BlinkFullHalfFull();


			var lightingClock = new RouletteLightingClock();
			// Three dark and three lit, repeated every six lamps, giving 30 ticks of 0.05 s for
			// each direction.
			float[] lightingClockTemplate = { 0, 0, 0, 1, 1, 1 };

			lightingClock.Init(RouletteController.Lamps, SnakeRewardStepTime, lightingClockTemplate);
			lightingClock.Rotate(RouletteLightingClock.Direction.Left);

			while (lightingClock.IsInProgress())
			{
				lightingClock.OnFrameUpdate(Time.deltaTime);
				yield return null;
			}

			yield return BlinkFullHalfFull();

			lightingClock.Rotate(RouletteLightingClock.Direction.Right);

			while (lightingClock.IsInProgress())
			{
				lightingClock.OnFrameUpdate(Time.deltaTime);
				yield return null;
			}

			yield return BlinkFullHalfFull();
		}
	}

	/// <summary>
	/// Six 0.25 s steps, 1.5 s in all: full, off, alternating, off, full, off.
	/// </summary>
	IEnumerator BlinkFullHalfFull()
	{
		SetupLamps(Roulette.Brightness.Full);

		yield return new WaitForSeconds(0.25f);
		SetupLamps(Roulette.Brightness.Off);
		yield return new WaitForSeconds(0.25f);
		LampsOnePerOne();
		yield return new WaitForSeconds(0.25f);
		SetupLamps(Roulette.Brightness.Off);
		yield return new WaitForSeconds(0.25f);
		SetupLamps(Roulette.Brightness.Full);
		yield return new WaitForSeconds(0.25f);
		SetupLamps(Roulette.Brightness.Off);
		yield return new WaitForSeconds(0.25f);
	}

	IEnumerator CoReward()
	{
		SetupLamps(Roulette.Brightness.Full);
		yield return new WaitForSeconds(0.5f);

		// Runs until the mode changes.
		while (true)
		{

			SetupLamps(Roulette.Brightness.Full);
			yield return new WaitForSeconds(0.25f);
			SetupLamps(Roulette.Brightness.Off);
			yield return new WaitForSeconds(0.25f);

			LampsOnePerOne();
			yield return new WaitForSeconds(0.25f);
			SetupLamps(Roulette.Brightness.Off);
			yield return new WaitForSeconds(0.25f);
		}
	}

	float rewardWinLighting;

	/// <summary>
	/// Only the first overflow starts the 0.1 s tween of the winning lamp to full brightness.
	/// </summary>
	void OnOwerflowCoRewardSnake(RouletteLightingSnake lighting)
	{
		if (lighting.Overflow != 1)
			return;

		DOTween.To(() => rewardWinLighting, (c) => rewardWinLighting = c, 1, 0.1f);
	}

	IEnumerator CoRotateLighting()
	{
		lightingRotation.Reset();
		lightingRotation.Enabled = true;

		// Light up items only in last seconds of rotating
		float snakeDuration = 0.75f; // snake animation duration
		// The wait ends snakeDuration before TimeStop plus TimeBack; meanwhile the enabled
		// rotation helper repaints Lamps on each rotation change.
		float rotationDuration = RouletteController.AssetScriptable.RouletteEasing.TimeStop +
			RouletteController.AssetScriptable.RouletteEasing.TimeBack;

		yield return new WaitForSeconds(rotationDuration - snakeDuration);

		// ## ApplySpinFinishingLighting

		SoundManager.Instance.PlayRouletteLight();

		SetupLamps(Roulette.Brightness.Off);
		int win = RouletteController.GetCurrentSegment();

		var lightingSnakeSegments = new RouletteLightingSnake();
		lightingSnakeSegments.Init(RouletteController.SegmentsLamps);
		lightingSnakeSegments.OverflowEvent += OnOwerflowCoRewardSnake;

		lightingSnakeSegments.Reset(win, RouletteLightingSnake.Mode.FadeSnake,
			SnakeRewardStepTime, Roulette.Direction.Clockwise, 1);

		bool snakeInProgress = true;

		rewardWinLighting = 0.2f;

		while (snakeInProgress)
		{
			lightingSnakeSegments.OnFrameUpdate(Time.deltaTime);
			snakeInProgress = lightingSnakeSegments.IsInProgress();

			// Set after the snake renders, so the winning segment lamp keeps the tweened value,
			// which starts at 0.2, instead of the snake's fade.
			RouletteController.SegmentsLamps[win].Lighting = rewardWinLighting;
			yield return null;
		}
	}

	/// <summary>
	/// Enables the rotation helper for a single repaint, so later rotation events leave Lamps
	/// unchanged, then lights only the winning segment lamp.
	/// </summary>
	void RewardInitial()
	{
		lightingRotation.Enabled = true;
		lightingRotation.OnRotationChanged();
		lightingRotation.Enabled = false;

		int win = RouletteController.GetCurrentSegment();
		foreach (var l in RouletteController.SegmentsLamps)
			l.Lighting = 0;

		RouletteController.SegmentsLamps[win].Lighting = 1;
	}

	void Clear()
	{
		lightingRotation.Enabled = false;

		if (sequence == null)
			return;

		RouletteController.StopCoroutine(sequence);
		sequence = null;
	}

	#region API

	public void SwitchMode(Roulette.Lighting newMode)
	{
		// A repeated mode does not restart its sequence.
		if (currentMode == newMode)
			return;

		// For an unknown mode the old sequence is already stopped when the exception is thrown,
		// and currentMode keeps its previous value.
		Clear();

		switch (newMode)
		{
			case Roulette.Lighting.Initial:
				sequence = RouletteController.StartCoroutine(CoInitial());
				break;

			case Roulette.Lighting.Reward:
				sequence = RouletteController.StartCoroutine(CoReward());
				break;

			case Roulette.Lighting.Rotate:
				sequence = RouletteController.StartCoroutine(CoRotateLighting());
				break;

			case Roulette.Lighting.RewardInitial:
				RewardInitial();
				break;

			default:
				throw new System.Exception("RouletteLightingController. Unexpected Lighting: " + newMode);
		}

		currentMode = newMode;
	}

	void OnRotationChanged()
	{
		lightingRotation.OnRotationChanged();
	}

	#endregion API

	/// <summary>
	/// The Brightness value's number becomes the lamp level.
	/// </summary>
	void SetupLamps(Roulette.Brightness brightness)
	{
		foreach (var l in RouletteController.Lamps)
			l.Lighting = (float)brightness;
	}

	void LampsOnePerOne()
	{
		for (int i = 0; i < RouletteController.Lamps.Count; i++)
		{
			var l = RouletteController.Lamps[i];
			if (i % 2 == 0)
				l.Lighting = 0;
			else
				l.Lighting = 1;
		}
	}

	public void Dispose()
	{
		Clear();
	}
}
