/*
 * Places in-game ad textures on configured targets: named scene objects, buttons and images.
 * LoadIgaItems builds a map from location id to target id using the app config, and the prefix of
 * the target id picks the kind of target. UpdateOrdered applies ads once to the first registered
 * state's root control after the ad manager is initialized. HandleEvent applies a single placement
 * whenever an AdTextureReadyMessage arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using Logger = Client.Logger;
using Magic.Gui.Unity.Controls;

public class StateIga : State
{
	/// <summary>
	/// Only the first entry is used, by UpdateOrdered and HandleEvent; RegisterState keeps entries
	/// unique.
	/// </summary>
	private           List<State>        mRegisteredStates = new List<State>();
	/// <summary>
	/// Maps location id to target id; a value's prefix of HudIga, ButtonIga or ImageIga decides how
	/// that target is filled.
	/// </summary>
	private           Dictionary<int, string> m_locationIdDict = new Dictionary<int, string>();
	/// <summary>
	/// Set only by ApplyTextures when it receives a non-null object; until an outside caller passes
	/// one, the HUD texture passes return at once.
	/// </summary>
	private           GameObject m_HUDiigaControllerGameObject;
    private bool mIgaIsInitiated;
	
	public StateIga()
    {
    }
	
	public override void OnEnter()
	{
		base.OnEnter();
		LoadIgaItems();
		// Cleared on each entry so that UpdateOrdered applies ads again for this visit.
		mIgaIsInitiated = false;
	}
	
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// Each check guards the next: ads are applied only with an initialized ad manager and a
		// non-null first registered state for which au() is true.
		if(!mIgaIsInitiated
		   && ar<AdManagerIga>().IsInitialized
		   && mRegisteredStates.Count > 0
		   && mRegisteredStates[0] != null
		   && ((ControlNode)mRegisteredStates[0]).au())
		{
			Control control = mRegisteredStates[0].RootControl;
			ApplyAds(control, m_HUDiigaControllerGameObject, true);
			mIgaIsInitiated = true;
		}
	}
	
	public void RegisterState (State xmlefState)
	{
		Logger.A(LogCat.STATE, "StateIga registering: " + xmlefState.name);
		if(!mRegisteredStates.Contains(xmlefState))    
		{
			Logger.A(LogCat.STATE, "StateIga adding state: " + xmlefState.name);
			mRegisteredStates.Add(xmlefState);
		}
	}
	
	public void UnregisterState(State xmlefState)
	{
		// A null argument is ignored, and removing a state that was never registered has no
		// effect.
		if(xmlefState != null)
		{
			mRegisteredStates.Remove(xmlefState);
		}
	}
	
	public void ApplyAds(Control rootControl, GameObject HUDiigaControllerGameObject, bool logImpression)
	{
		if(ar<AdManagerIga>().IsInitialized)
		{
			ApplyButtonsAndImages(rootControl, logImpression);
			ApplyTextures (HUDiigaControllerGameObject);
		}
	}
	
	public void LoadIgaItems()
	{
		XmlAppSectionIgaAds eggs = BuildConfiguration.AppConfigStore.GetSection<XmlAppSectionIgaAds>();
		if(eggs != null)
		{
			foreach(XmlIgaItem button in eggs.IgaItems)
			{
				if(button != null)
				{
					// The first item for a location id wins; later duplicates are only logged.
					if(!m_locationIdDict.ContainsKey(button.LocationId))
					{
						m_locationIdDict[button.LocationId] = button.Id;
					}
					else
					{
						Logger.Error("The Button " + button.Id + " has duplicated id " + System.Convert.ToString(button.LocationId), null);
					}
				}
			}
		}
	}
	
	public void ShowAd(int locationId)
	{
		// Location ids that are not configured are ignored.
		if(m_locationIdDict.ContainsKey(locationId))
		{
			ar<AdManagerIga>().D(locationId);
		}
	}

	public void ApplyTextures(GameObject HUDiigaControllerGameObject)
	{
		if(HUDiigaControllerGameObject == null) { return; }
		
		m_HUDiigaControllerGameObject = HUDiigaControllerGameObject;
		foreach(int locationId in m_locationIdDict.Keys)
		{
			string id = m_locationIdDict[locationId];
			// Targets are scene objects found by name; a missing object or texture ends the whole
			// loop, so entries enumerated after it are skipped in this pass.
			if(id.StartsWith("HudIga"))
			{
				GameObject vb = GameObject.Find(id);
				if(vb == null)
				{
					Logger.LogWarning (LogCat.DIGA, "Can't find a defined gameobject with " + id + " in the scene", null);
					break;
				}
				
				Texture2D diTexture = ar<AdManagerIga>().b(locationId);
				if (diTexture == null)
				{
					vb.SetActive(false);
					Logger.LogWarning (LogCat.DIGA, "Couldn't find a texture for button = " + m_locationIdDict[locationId], null);
					break;
				}
				
				MeshRenderer m = (MeshRenderer)vb.GetComponent<MeshRenderer>();
				m.material.mainTexture = diTexture;
			}
		}
	}
	
	public void ApplyButtonsAndImages(Control rootControl, bool logImpression)
	{
		if(rootControl == null) { return; }
		
		foreach(int locationId in m_locationIdDict.Keys)
		{
			if(!m_locationIdDict.ContainsKey(locationId)) { continue; }
			string myId = m_locationIdDict[locationId];
			// A missing control only skips its entry, but a missing texture hides the control and
			// ends the whole loop.
			if(myId.StartsWith("ButtonIga"))
			{
				Magic.Gui.Unity.Controls.Button button = rootControl.GetControlById<Magic.Gui.Unity.Controls.Button>(myId);
				if(button == null) { continue; }
				
				Texture2D diTexture = ar<AdManagerIga>().b(locationId);
				if(diTexture == null)
				{
					Logger.LogWarning (LogCat.DIGA, "Couldn't find a texture for button = " + m_locationIdDict[locationId], null);
					button.Visible = false;
					break;
				}
				
				button.SetEnabled(diTexture);
				
				string key = ar<AdManagerIga>().C(locationId);
				if(!string.IsNullOrEmpty(key))
				{
					// The handler captures this iteration's key and locationId; without a key, the
					// button keeps whatever OnAction it already had.
					button.OnAction = delegate(Magic.Gui.Unity.Controls.Button but) { OpenAdLink(key, locationId); };
				}
				
				// At this point Visible is always true, so an impression is logged whenever
				// logImpression is set.
				if(!button.Visible)
				{
					button.Visible = true;
				}
				
				if(button.Visible)
				{
					// D is called for this location only when logImpression is set.
					if(logImpression)
					{
						ar<AdManagerIga>().D(locationId);
					}
				}
			}
			else if(myId.StartsWith("ImageIga"))
			{
				Magic.Gui.Unity.Controls.Image xmlefImage = rootControl.GetControlById<Magic.Gui.Unity.Controls.Image>(myId);
				if(xmlefImage == null) { continue; }
				
				Texture2D diTexture = ar<AdManagerIga>().b(locationId);
				if(diTexture == null)
				{
					Logger.LogWarning (LogCat.DIGA, "Couldn't find a texture for image = " + m_locationIdDict[locationId], null);
					xmlefImage.Visible = false;
					break;
				}
				
				if(!xmlefImage.Visible)
				{
					xmlefImage.Visible = true;
				}
				xmlefImage.A(diTexture);
				
				if(xmlefImage.Visible)
				{
					if(logImpression)
					{
						ar<AdManagerIga>().D(locationId);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Handles only the location named by the token. Unlike ApplyButtonsAndImages, it calls D
	/// whenever the control is shown, and a missing texture hides the control and returns.
	/// </summary>
	public void ApplyToPlacement(Control rootControl, AchievementsAndAds.AdManager.AdContent adCenterToken)
	{
		string myId;
		if(adCenterToken != null && rootControl != null && m_locationIdDict.ContainsKey(adCenterToken.LocationId))
		{
			myId = m_locationIdDict[adCenterToken.LocationId];
			if(myId.StartsWith("ButtonIga"))
			{
				Magic.Gui.Unity.Controls.Button button = rootControl.GetControlById<Magic.Gui.Unity.Controls.Button>(myId);
				if(button != null)
				{
					Texture2D diTexture;
					diTexture = ar<AdManagerIga>().b(adCenterToken.LocationId);
					if(diTexture == null)
					{
						Logger.a (LogCat.DIGA, "Couldn't find a texture for button = " + m_locationIdDict[adCenterToken.LocationId] + "in state " + rootControl.LayoutName.ToString(), null);
						button.Visible = false;
						return;
					}
					
					button.SetEnabled(diTexture);
					
					string key = ar<AdManagerIga>().C(adCenterToken.LocationId);
					if(!string.IsNullOrEmpty(key))
					{
						button.OnAction = delegate(Magic.Gui.Unity.Controls.Button but) { OpenAdLink(key, adCenterToken.LocationId); };
					}
					
					if(!button.Visible)
					{
						button.Visible = true;
					}
					if(button.Visible)
					{
						ar<AdManagerIga>().D(adCenterToken.LocationId);
					}
				}
			}
			
			// This is not an else branch, but no id can start with both prefixes, so at most one
			// branch runs.
			if(myId.StartsWith("ImageIga"))
			{
				
				Magic.Gui.Unity.Controls.Image xmlefImage = rootControl.GetControlById<Magic.Gui.Unity.Controls.Image>(myId);
				if(xmlefImage != null)
				{
					Texture2D diTexture = ar<AdManagerIga>().b(adCenterToken.LocationId);
					if(diTexture == null)
					{
						Logger.a (LogCat.DIGA, "Couldn't find a texture for image = " + m_locationIdDict[adCenterToken.LocationId], null);
						xmlefImage.Visible = false;
						return;
					}
					
					xmlefImage.A(diTexture);
					if(!xmlefImage.Visible)
					{
						xmlefImage.Visible = true;
					}
					
					if(xmlefImage.Visible)
					{
						ar<AdManagerIga>().D(adCenterToken.LocationId);
					}
				}
			}
		}
	}
	
	//Assuming we are not setting the same id as both button or another component
	public override void  HandleEvent (object who, ref bool passDown)
	{
		base.HandleEvent(who, ref passDown);
		
		if (who is AchievementsAndAds.AdTextureReadyMessage)
		{
			AchievementsAndAds.AdTextureReadyMessage request = who as AchievementsAndAds.AdTextureReadyMessage;
			
			// The placement is applied only when the first registered state is non-null, passes
			// au(), and the message carries content.
			if(mRegisteredStates.Count > 0 && mRegisteredStates[0] != null && ((ControlNode)mRegisteredStates[0]).au())
			{
				Control qq = mRegisteredStates[0].RootControl;
				
				if(request.Content != null)
				{
					ApplyToPlacement(qq, request.Content);
					// HUD textures are applied again from the stored object, which does nothing
					// while that object is null.
					ApplyTextures(m_HUDiigaControllerGameObject);
				}
			}
		}
	}
	
	public void OpenAdLink (string postURL, int locationId)
	{
		this.aK<WebViewPluginManager>().J(postURL);
		ar<AdManagerIga>().D(locationId);
	}
	
	public void OpenAdLinkAndDismiss (string postURL, int locationId)
	{
		// Makes the same two calls as OpenAdLink.
		this.aK<WebViewPluginManager>().J(postURL);
		ar<AdManagerIga>().D(locationId);
	}
}
