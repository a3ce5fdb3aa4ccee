using UnityEngine;

public class RouletteLightingRotation
{
	RouletteLightingController controller;

	public bool Enabled { get; set; }

	float delta;
	float lastRotation;

	public RouletteLightingRotation Init(RouletteLightingController controller)
	{
		this.controller = controller;
		return this;
	}

	public void Reset()
	{
		// MaxValue makes the first angle delta always become the minimum.
		delta = float.MaxValue;
		lastRotation = controller.RouletteController.SegmentsRotation;
	}

	float GetAngleDelta(float value1, float value2)
	{
		// The second term sees a turn across 0 degrees as small either way: from 1 to 359, or from
		// 359 to 1, it gives 2.
		return Mathf.Min(Mathf.Abs(value1 - value2), 360f - Mathf.Abs(value1 - value2));
	}

	public void OnRotationChanged()
	{
		if (!Enabled)
			return;

		// On slow stopping Spin it is needed to set light of unlighten elements
		// (which can appear after several circle turns)
		// to some low level.
		float angleDelta = GetAngleDelta(lastRotation, controller.RouletteController.SegmentsRotation);
		if (angleDelta < delta)
			delta = angleDelta;

		lastRotation = controller.RouletteController.SegmentsRotation;

		// t is 1 at 0° and 360° and 0 at 180°. Even lamps follow t and odd lamps follow 1 - t.
		float t = Mathf.InverseLerp(0, 360, controller.RouletteController.SegmentsRotation);
		t = Mathf.Lerp(-1, 1, t);
		t = Mathf.Abs(t);
		for (int i = 0; i < controller.RouletteController.Lamps.Count; i++)
		{
			var lamp = controller.RouletteController.Lamps[i];
			float lightValue = 0;
			if (i % 2 == 0)
			{
				lightValue = Mathf.Abs(t);
			}
			else
			{
				lightValue = 1 - Mathf.Abs(t);
			}
			// Once the per-event rotation falls below 1 degree, brightness is scaled down by it,
			// which dims the lamps as the wheel comes to rest.
			if (delta < 1)
				lightValue *= delta;
			lamp.Lighting = lightValue;
		}
	}
}
