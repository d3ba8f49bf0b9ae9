/*
 * Keeps an in-memory snapshot of a report's examination, diagnosis and recommendation text,
 * pictures and action entries in a static field, so another instance, for example in a later
 * scene, can restore it. Nothing is written to disk.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;

[Serializable]
public class CompteRendu
{
	public string examen;
	public string diagnostic;
	public string recommendations;
	public List<string> catEntries;
	public List<Texture2D> pictures;
}

public class CompteRenduSaver : MonoBehaviour {

	public TMP_InputField examenText, diagnosticText, recommendationsText;
	public CATManager catManager;
	public PicturesRoaster picturesRoaster;

	public bool loadOnAwake;

	/// <summary>
	/// Shared by all instances and null until Save runs, so Load does nothing before then.
	/// </summary>
	public static CompteRendu compteRendu;

	void Start () {
		if(loadOnAwake)
		{
			Load();
		}
	}

	[ContextMenu("Save")]
	public void Save()
	{
		compteRendu = new CompteRendu();
		compteRendu.examen = examenText.text;
		compteRendu.diagnostic = diagnosticText.text;
		compteRendu.recommendations = recommendationsText.text;
		compteRendu.pictures = picturesRoaster.GetPictures();
		compteRendu.catEntries = catManager.GetEntriesList();
	}

	[ContextMenu("Load")]
	public void Load()
	{
		if(compteRendu != null)
		{
			examenText.text = compteRendu.examen;
			diagnosticText.text = compteRendu.diagnostic;
			recommendationsText.text = compteRendu.recommendations;

			// Pictures and entries are added to what is already displayed; nothing is replaced.
			foreach (Texture2D pic in compteRendu.pictures)
			{
				picturesRoaster.DisplayPicture(pic);
	}

	foreach (string entry in compteRendu.catEntries)
	{
		catManager.AddEntryFromString(entry);
	}
}
	}
}
