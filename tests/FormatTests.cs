/*
 * Tests the helpers that turn numbers, colours and rank entries into text, without running any
 * scene.
 */
using UnityEngine;
using Xunit;

public class FormatTests : GameTest
{
    /// <summary>
    /// The decimal is cut, not rounded: 1550 gives 1.5K, not 1.6K, and 2000 gives 2K, with no zero
    /// decimal.
    /// </summary>
    [Theory]
    [InlineData(999, "999")]
    [InlineData(1550, "1.5K")]
    [InlineData(2000, "2K")]
    [InlineData(2500000, "2.5M")]
    [InlineData(1000000000, "1B")]
    public void NumbersAreShortenedWithOneTruncatedDecimal(int value, string text)
    {
        Assert.Equal(text, NumberFormat.Format(value));
    }

    [Fact]
    public void HexColoursRoundTrip()
    {
        Color color = HexToColor.ToColor("FF0010");

        Assert.Equal("FF0010", HexToColor.ToHex(color));
        // A six-digit code gives a fully opaque colour.
        Assert.Equal(1f, color.a);
    }

    [Fact]
    public void RankMessageTakesTheKeyBeforeTheStarAndTheTarget()
    {
        RankEntry rank = new RankEntry { RankMessage = "Complete [NUM] puzzles*", Target = 12 };

        Assert.Equal("Complete 12 puzzles", RankHelper.GetRankMessage(rank));
    }
}
