/*
 * On each change, writes the current progress count into a TextMeshPro label. When at least three
 * stage end values exist, it also writes the first three as the required amounts for stages 1 to
 * 3.
 */
using AM.MetaSystem;
using TMPro;
using Utils;

public class MetaTLEProgressView : MetaView<MetaTLEWinLevels>
{
	[UnityEngine.SerializeField] private TextMeshProUGUI m_currentProgressCount;

	[UnityEngine.SerializeField] private TextMeshProUGUI m_requiredProgressStage1;
	[UnityEngine.SerializeField] private TextMeshProUGUI m_requiredProgressStage2;
	[UnityEngine.SerializeField] private TextMeshProUGUI m_requiredProgressStage3;

	protected override void OnChanged()
	{
		var obj = GetObject();

		if (obj == null)
		{
			return;
		}

		// The count is written even when the stage values are missing.
		Helpers.SetText(m_currentProgressCount, obj.Progress.ToString());

		if (obj.ProgressStageEndValues != null && obj.ProgressStageEndValues.Length >= 3)
		{
			Helpers.SetText(m_requiredProgressStage1, obj.ProgressStageEndValues[0].ToString());
			Helpers.SetText(m_requiredProgressStage2, obj.ProgressStageEndValues[1].ToString());
			Helpers.SetText(m_requiredProgressStage3, obj.ProgressStageEndValues[2].ToString());
		}
	}
}
