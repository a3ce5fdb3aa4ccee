/*
 * Sets lamps one by one along the ring from a start index to a stop index, advancing one lamp per
 * 0.05 s and wrapping at either end. Reset paints the start lamp with the target value, and
 * OnFrameUpdate paints each newly reached lamp the same way. IsInProgress turns false once the
 * stop lamp is painted.
 */
using System;

public class RouletteLightingWings
{
	public const float StepTime = 0.05f;

	RouletteLightingController controller;
	float currentStepTime;
	int currentIndex;
	int stopIndex;
	Roulette.Direction direction;
	float targetValue;

	public RouletteLightingWings Init(RouletteLightingController controller)
	{
		this.controller = controller;
		return this;
	}

	public void Reset(int from, int to, Roulette.Direction direction, float targetValue)
	{
		currentStepTime = 0;
		currentIndex = from;
		stopIndex = to;
		this.direction = direction;
		this.targetValue = targetValue;

		controller.RouletteController.Lamps[currentIndex].Lighting = targetValue;
	}

	public bool IsInProgress()
	{
		return currentIndex != stopIndex;
	}

	public void OnFrameUpdate(float deltaTime)
	{
		currentStepTime += deltaTime;
		if (currentStepTime >= StepTime)
		{
			currentStepTime -= StepTime;

			currentIndex += (int)direction;
			if (currentIndex < 0)
				currentIndex = controller.RouletteController.Lamps.Count - 1;
			if (currentIndex >= controller.RouletteController.Lamps.Count)
				currentIndex = 0;

			var lamp = controller.RouletteController.Lamps[currentIndex];
			lamp.Lighting = targetValue;
		}
	}
}
