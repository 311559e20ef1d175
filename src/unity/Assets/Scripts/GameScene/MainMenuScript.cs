/*
 * Holds GameController.Paused true from Awake through every Update while the menu exists, and
 * starts menu music on Start.
 */
using System.Security;
using UnityEngine;
using GameCodeShared;
using Utils;

public class MainMenuScript : MonoBehaviour
{
	public MainMenuScript()
	{
	}
	
	public void OnDestroy()
	{
	}
	
	public void Awake()
	{
		GameController.Paused = true;
	}
	
	public void Start()
	{
		MusicPlayer.OnStartMenu();
		GameController.Paused = true;
	}
	
	public void Update()
	{
		GameController.Paused = true;
	}
}
