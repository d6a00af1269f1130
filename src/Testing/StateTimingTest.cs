/*
 * Reports the difference between two Client.Logger.J() readings, scaled by 1000, as a build
 * statistic keyed stateName plus "LT". The first evaluation takes the start reading, and a later
 * one takes the end reading once the state is active with a RootControl.
 */
using System;
using UnityEngine;

namespace Testing
{
	public class StateTimingTest : TestAction
	{
		string m_stateName;
		float m_startDuration = -1.0f;
		
		public StateTimingTest(Type stateType, String stateName, String checkName = "", float checkTimeout = 20) : base (stateType, checkTimeout, checkName)
		{
			this.m_stateName = stateName;
		}

		protected override void Evaluate(out bool DoSuccess, out bool DoFailure, jM TRACE)
		{
			DoFailure = false;
			
			// Evaluate first runs only after CHECK_GRANULARITY has passed in Check, so the start
			// reading is taken then, not when the test began.
			if (m_startDuration == -1.0f) {
				m_startDuration = Client.Logger.J();
				DoSuccess = false;
				
			} else {
				State state = this.FindActiveState ();
				if (state != null && state.RootControl != null) {
					DoSuccess = true;
					float endTime = Client.Logger.J ();
					float diff = endTime - m_startDuration;
					
					TRACE.A(FormatStatistic(m_stateName + "LT", Convert.ToString(diff * 1000.0f)));
				} else {
					DoSuccess = false;
				}
			}
			
			return;
		}
	}


}
