/*
 * Extension that rotates a Texture2D in place by a quarter turn or a half turn. It rewrites the
 * pixels and resizes the texture for quarter turns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Texture2DExtensions
{
    public enum Rotation
	{
		Left,
		Right,
		HalfCircle
	}

	public static void Rotate(this Texture2D texture, Rotation rotation) {	
		
		var originalPixels = texture.GetPixels32();
		
		IEnumerable<Color32> rotatedPixels;
		
		if (rotation == Rotation.HalfCircle)
		{
			// Reversing the flat pixel array gives a half turn, and the size stays the same.
			rotatedPixels = originalPixels.Reverse();
		}
		else
		{
			// Row starts are listed from the top row down, once per column, so each output row is
			// one source column read top to bottom. With w=3, h=2 the starts are [3,0], and
			// columns 0, 1, 2 yield 3,0 / 4,1 / 5,2. The start array and column count are computed
			// before Resize, so the deferred query keeps the old dimensions.
			rotatedPixels = Enumerable.Repeat(
				Enumerable.Range(0, texture.height)
					.Select(i => i * texture.width)
					.Reverse()
					.ToArray(), texture.width)
				.SelectMany((rowStarts, column) =>
					rowStarts.Select(i => originalPixels[i + column]));
			
			if (rotation == Rotation.Right) {
				// Right is the Left result reversed, which adds a half turn.
				rotatedPixels = rotatedPixels.Reverse();
			}

			// A quarter turn swaps width and height.
			texture.Resize(texture.height, texture.width);
		}

		texture.SetPixels32(rotatedPixels.ToArray());
		texture.Apply();
	}
}
