using System;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Extension class for creating animation for TextColor.
/// </summary>
static class ColorAnimationExtensions_InputView
{
	/// <summary>
	/// Animates the color of text from the current color to a target color.
	/// </summary>
	/// <param name="element">Element to animate color on.</param>
	/// <param name="color">Color to animate to.</param>
	/// <param name="rate">The rate of animation in ms, default is 16^u.</param>
	/// <param name="length">The length in ms, default is 250^u.</param>
	/// <param name="easing">Easing parameter. Default if null is Easing.Linear.</param>
	/// <returns>Returns true if the animation had a result otherwise false. </returns>
	/// <exception cref="ArgumentNullException">Is thrown if element or color parameters are null.</exception>
	public static Task<bool> TextColorTo(this InputView element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		// Both arguments are checked before any state is touched, so a null never reaches the
		// animation setup.
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		// Only elements that implement ITextStyle are accepted; anything else is rejected with
		// ArgumentException before the animation is built.
		if (element is not ITextStyle _)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		var InputViewElement = (InputView)element;

		// When applying a style we don't set the TextColor, so it's null.
		// This will go through the platform array, getting converted as the control can't hold a null-reference.
		// To resolve this we check if the TextColor is null, and apply the ConversionExtensions value, as this extension requires a TextColor.
		// Discussion here: https://github.com/CommunityToolkit/Maui/discussions/692
		InputViewElement.TextColor ??= Colors.Transparent;

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();

			// Each channel gets its own child animation across the full 0 to 1 span, so all four
			// run together. Each captures its start value from TextColor when it is created, which
			// is why the null fallback above must run first.
			animation.Add(0, 1, RedAnimation(InputViewElement, color.Red));
			animation.Add(0, 1, GreenAnimation(InputViewElement, color.Green));
			animation.Add(0, 1, BlueAnimation(InputViewElement, color.Blue));
			animation.Add(0, 1, AlphaAnimation(InputViewElement, color.Alpha));

			// The animation is keyed by method name on this element, so a new call on the same
			// element takes over that handle. The finished callback completes the task with true.
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) => animationCompletionSource.SetResult(true));
		}
		catch (ArgumentException)
		{
			// An ArgumentException raised while building or committing is reported as a false
			// result instead of being thrown to the caller.
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}

	internal static Animation RedAnimation(InputView element, float targetRed)
	{
		return new Animation(v =>
		{
			// Every tick rebuilds the colour from the current TextColor, so the values that
			// sibling animations wrote to the other channels are kept.
			element.TextColor = element.TextColor.WithRed(v);
		}, element.TextColor.Red, targetRed);
	}

	internal static Animation GreenAnimation(InputView element, float targetGreen)
	{
		return new Animation(v =>
		{
			element.TextColor = element.TextColor.WithGreen(v);
		}, element.TextColor.Green, targetGreen);
	}

	internal static Animation BlueAnimation(InputView element, float targetBlue)
	{
		return new Animation(v =>
		{
			element.TextColor = element.TextColor.WithBlue(v);
		}, element.TextColor.Blue, targetBlue);
	}

	internal static Animation AlphaAnimation(InputView element, float targetAlpha)
	{
		return new Animation(v =>
		{
			element.TextColor = element.TextColor.WithAlpha((float)v);
		}, element.TextColor.Alpha, targetAlpha);
	}
}
