using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves a head along the lamps, growing the lit or dark body by one lamp every growStep steps. In
/// FadeSnake it ends after ElementsFade overflows.
/// </summary>
public class RouletteLightingSnake
{
	public const int ElementsFade = 3;

	public event Action<RouletteLightingSnake> OverflowEvent = (a) => { };

	public enum Mode
    {
		LightSnake,
		DarkSnake,
		FadeSnake,
	}

	List<RouletteLamp> lamps;

	int currentIndex;
	int currentStep;
	int size;
	public int Overflow { get; private set; }
	float currentTime;
	Mode currentMode;
	float stepTime;
	Roulette.Direction direction;
	int growStep;

	public RouletteLightingSnake Init(List<RouletteLamp> lamps)
	{
		this.lamps = lamps;
		return this;
	}

	public void Reset(int currentIndex, Mode mode, float stepTime, Roulette.Direction direction, int growStep)
	{
		this.currentIndex = currentIndex;
		currentStep = 0;
		size = 1;
		currentTime = 0;
		Overflow = 0;
		currentMode = mode;
		this.stepTime = stepTime;
		this.direction = direction;
		this.growStep = growStep;
		Render();
	}

	public float GetLightValue(bool isSnake, int indexLengthRelative, int lampIndex, RouletteLamp lamp)
	{
		switch (currentMode)
		{
			case Mode.DarkSnake:
				if (isSnake)
					return 0;

				return 1;

			case Mode.LightSnake:
				if (isSnake)
					return 1;

				return 0;

			case Mode.FadeSnake:
				if (!isSnake)
					return 0;


				if (Overflow != 0)
					if (indexLengthRelative < Overflow)
						return 0;

				// Only the first three body elements are lit: element 0 is 1, 1 is 2/3, and 2 is
				// 1/3. Each overflow blanks one more element from the head.
				int targetIndex = ElementsFade - indexLengthRelative;
				if (targetIndex < 0)
					return 0;

				return Mathf.InverseLerp(0, ElementsFade, targetIndex);

			default:
				throw new Exception("Unexpected mode: " + currentMode);
		}
	}

	public bool IsInProgress()
	{
		if (currentMode == Mode.FadeSnake)
			return Overflow < ElementsFade;
		return size < lamps.Count;
	}

	public void OnFrameUpdate(float deltaTime)
	{
		currentTime += deltaTime;
		if  (currentTime >= stepTime)
		{
			currentTime -= stepTime;

			currentIndex += (int)direction;
			if (currentIndex >= lamps.Count)
				currentIndex = 0;
			if (currentIndex < 0)
				currentIndex = lamps.Count - 1;

			currentStep++;

			if (currentStep >= growStep)
			{
				currentStep = 0;
				size++;

				// Size is capped at the lamp count. Each further growth counts as an overflow
				// instead.
				if (size > lamps.Count)
                {
					size = lamps.Count;
					Overflow++;
					OverflowEvent(this);
                }
			}

			Render();
		}
	}

	void Render()
	{
		for (int i = 0; i < lamps.Count; i++)
		{
			bool isSnake = i < size;

			// Now i is lamp index,
			// but we want to have index of the fade snake element.
			// if (i == 0)
			//     index should be currentIndex.
			// else if (i == 1)
			//     reverse direction index <- 1

			// TargetIndex is Index of the snakeElement[i],
			int targetIndex = currentIndex - (int)direction * i;

			// now we should make targetIndex in range of [0..lampsMax)
			// first, convert targetIndex to positie value
			int validTargetIndex = GetIndex(targetIndex, lamps.Count);

			// now validTargetIndex is property lamp index of the target lamp.
			// Now we can calculate lamp fade value.

			float lightValue = GetLightValue(isSnake, i, validTargetIndex, lamps[validTargetIndex]);

			// and apply corrected lamp.
			lamps[validTargetIndex].Lighting = lightValue;
		}
	}

	/// <summary>
	/// Corrects by at most one length, so i must stay within (-length, 2*length).
	/// </summary>
	int GetIndex(int i, int length)
	{
		if (i < 0)
			return length + i;

		if (i >= length)
			return i - length;

		return i;
	}
}
