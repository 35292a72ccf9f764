using UnityEngine;
using System.Reflection;
using System;

//Used to localize strings
//Just add new languages to enum Languages to get them to show up
public static class LangMan
{
	public enum Languages { EN }; //Add as many languages as you need
	static Languages language = Languages.EN;
	static System.Type classType = System.Type.GetType(language.ToString());

	public static Languages Language
	{
		set
		{
			language = value;
			//Gets us the proper class - Languages.EN = "EN"
			classType = System.Type.GetType(language.ToString());

			//If we haven't localized, revert to English
			if(classType == null)
				classType = System.Type.GetType(Languages.EN.ToString());
		}

		get{ return language; }
	}

	//Use this function anywhere you'd have a string
	public static string GetString(string name)
	{
		FieldInfo fieldInfo = classType.GetField(name);

		//If we can't find it, search in the english class, if that fails, assume we mispelled something
		//and return [NO LOCALIZATION]
		if(fieldInfo == null)
		{
			fieldInfo = System.Type.GetType(Languages.EN.ToString()).GetField(name);
			if(fieldInfo == null)
				return "[NO LOCALIZATION]";
		}

		return fieldInfo.GetValue(null).ToString();
	}
}
