using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImageAlphaAnimator : MonoBehaviour {

	private Image image;

	private int index;
	public List<float> alphas;
	public int startIndex;

	// Use this for initialization
	void Awake()
	{
		image = GetComponent<Image>();
		index = startIndex;
	}
	
	// Update is called once per frame
	void Update()
	{
		index++;
		if (index == alphas.Count) index = 0;
		image.color = image.color.OverrideAlpha(alphas[index]);
	}
}
