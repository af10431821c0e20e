/*
 * Base for login providers: Login and MouseDown set Type, then SendMessage calls GetLogin or
 * GetRegistration on components of the same GameObject, which fill info and raise OnLogin,
 * OnRegistered or OnError.
 */
using System;
using UnityEngine;

public class AdapterLogin : MonoBehaviour
{
	public enum eType
	{
		Registation,
		Login
	}

	public class Info
	{
		public string login;

		public string password;

		public string namePlayer;

		public byte[] photo;

		public string providerID;
	}

	public bool isReady;

	public eType Type;

	public string providerID;

	public Info info = new Info();


	/// <summary>
	/// Empty default delegates let subclasses invoke these without null checks.
	/// </summary>
	public Action<Info> OnRegistered = delegate
	{
	};

	public Action<Info> OnLogin = delegate
	{
	};

	public Action OnError = delegate
	{
	};

	public void Login()
	{
		Type = eType.Login;
		SendMessage("GetLogin");
	}

	private void MouseDown()
	{
		Type = eType.Registation;
		SendMessage("GetRegistration");
	}
}
