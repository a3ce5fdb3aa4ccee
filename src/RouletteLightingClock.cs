/*
 * Repaints a ring of lamps from a repeating brightness template and shifts that pattern by one
 * lamp per tick. Init stores the lamps and template, and Rotate arms a run. Each OnFrameUpdate
 * call then moves the clock and repaints every lamp until the tick budget is spent.
 */
using System.Collections.Generic;

public class RouletteLightingClock
{
	public enum Direction
	{
		Left = -1,
		None = 0,
		Right = 1,
	}

	List<RouletteLamp> lamps;

	int clock;
	int ticksLeft;
	float currentTime;
	Direction currentDirection;

	float tickTime;
	float[] template;

	int lampsInSegment;
	int lastLampIndex;

	public RouletteLightingClock Init(List<RouletteLamp> lamps, float tickTime, float[] template)
	{
		this.lamps = lamps;
		this.tickTime = tickTime;
		this.template = template;

		lampsInSegment = template.Length;
		lastLampIndex = lampsInSegment - 1;
		return this;
	}

	public void OnFrameUpdate(float dt)
	{
		if (!IsInProgress())
			return;

		// At most one tick happens per call, and any leftover time carries into the next call.
		currentTime += dt;
		if (currentTime >= tickTime)
		{
			currentTime -= tickTime;

			clock += (int)currentDirection;
			if (clock > lastLampIndex)
				clock = 0;
			if (clock < 0)
				clock = lastLampIndex;

			ApplyClock();
			ticksLeft--;

		}
	}

	void ResetClock()
	{
		ticksLeft = 0;
		clock = 0;
		currentTime = 0;
		currentDirection = Direction.None;
	}

	public void Rotate(Direction direction) // direction -1 or 1
	{
		ResetClock();

		ticksLeft = template.Length * 5;
		currentDirection = direction;
	}

	public bool IsInProgress()
	{
		return ticksLeft > 0;
	}


	public void ApplyClock()
	{
		for (int i = 0; i < lamps.Count; i++)
		{
			var lamp = lamps[i];

			// Lamp i takes template[(i + clock) % length]: with six values and clock 2, lamp 0
			// takes index 2 and lamp 5 takes index 1.
			int templateIndex = (i + clock) % lampsInSegment;
			lamp.Lighting = template[templateIndex];
		}
	}
}
