/*
 * Sets colour property s1 to c1 on each material in we that declares it; does nothing when we is
 * null.
 */
using UnityEngine;

public class DressCustomizerMobile : DressCustomizer {
	protected override void A(string s1, Color c1)
	{
		if (this.we != null)
		{
			foreach (Material m in this.we.Materials)
			{
				if (m.HasProperty(s1))
				{
					m.SetColor(s1, c1);
				}
			}
		}
	}
}
