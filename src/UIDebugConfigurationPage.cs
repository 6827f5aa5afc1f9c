/*
 * Provides named handler methods for a debug configuration page: back navigation, dropdown
 * callbacks for server, latest configuration, configuration URL, and bundle path and postfix
 * choices, custom input save and cancel, bundle cache and player preference clearing, default
 * configuration presets, and timestamp actions. Every body is empty, so each call returns at once
 * without changing any state.
 */
using System;
using GameDTO;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;


public class UIDebugConfigurationPage : MonoBehaviour
{
	/***************************************
	 * EVENTS
	 * *************************************/

	public void Signal_OnBackClick()
	{
	}

	/***
	 * Webservices fields
	 */

	private void Signal_ServersDropDownChanged(int newValue)
	{
	}

	/// <summary>
	/// Dropdown callbacks come in pairs: one takes the new int value and the other takes a bool
	/// open state.
	/// </summary>
	private void Signal_ServersDropDownOpened(bool isOpen)
	{
	}

	/* 
	 * Latest configuration fields
	 */

	private void Signal_LatestDropDownChanged(int newValue)
	{
	}

	private void Signal_LatestDropDownOpened(bool isOpen)
	{
	}

	/* 
	 * Configuration urls fields
	 */

	private void Signal_ConfigurationUrlsDropDownChanged(int newValue)
	{
	}

	private void Signal_ConfigurationUrlsDropDownOpened(bool isOpen)
	{
	}

	/* 
	 * Bundle management fields
	 */

	private void Signal_BundlePathDropDownChanged(int newValue)
	{
	}

	private void Signal_BundlePathDropDownOpened(bool isOpen)
	{
	}

	private void Signal_BundlePostfixDropDownChanged(int newValue)
	{
	}

	private void Signal_BundlePostfixDropDownOpened(bool isOpen)
	{
	}

	/// <summary>
	/// Save and cancel for custom input, like every handler here, have empty bodies.
	/// </summary>
	public void Signal_OnCustomInputSaveClick()
	{

	}

	public void Signal_OnCustomInputCancelClick()
	{
	}

	public void Signal_ClearBundleCache()
	{
	}

	public void Signal_ClearPlayerPrefs()
	{
	}

	public void Signal_OnDefaultConfigDevClick()
	{
	}

	public void Signal_OnDefaultConfigLiveClick()
	{
	}

	public void Signal_OnDefaultConfigLiveNoCdnClick()
	{
	}
		

	/* Time Stamp */
	public void Signal_OnTimestampClick()
	{

	}
	public void Signal_OnSaveTimestampClick()
	{

	}

	public void Signal_OnUseDeviceDateTimeClick()
	{

	}
		
}
