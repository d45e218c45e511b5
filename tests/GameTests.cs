/*
 * Drives the game end to end through a Host: start builds the scene and loads a level and stage,
 * custom first writes the given text as level 9-1 in the output's levels folder, and play sends
 * text commands, failing on the first one the host rejects. Most tests then read the block's cells
 * through under, which prints them as space-separated x,y pairs in the order cells() gives, so
 * expected strings must keep that order. Engine.RunFrames advances the scene where input or
 * animation needs time. Input, PlayerPrefs, UnityAnalytics.projectId and the 9-1 file live outside
 * any one Host, so tests that depend on them set them first.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Cloud.Analytics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Every test builds the example's scene on the static engine stand-in, so they run one at a time in this class.
public class GameTests
{
    static Host start(int level, int stage)
    {
        Host h = Host.buildScene();
        h.load(level, stage);
        return h;
    }

    /// <summary>
    /// Each call overwrites the same 9-1 file, so calling it again within a test replaces the
    /// previous level and returns a fresh Host loaded from the new text.
    /// </summary>
    static Host custom(string level)
    {
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "levels", "9-1.txt"), level);
        return start(9, 1);
    }

    /// <summary>
    /// The command text is the assertion message, so a failure names the command that returned
    /// false, and the commands after it are not sent.
    /// </summary>
    static void play(Host h, params string[] commands)
    {
        foreach (string c in commands)
            Assert.True(h.command(c), c);
    }

    static string under(Host h)
    {
        return string.Join(" ", h.cells().Select(p => p.x + "," + p.y));
    }

    static IntVector2 cell(int x, int y)
    {
        return new IntVector2(x, y);
    }

    [Fact]
    public void loadStagePlacesTilesLiftsTheBoardAndBeginLetsTheBlockIn()
    {
        Host h = Host.buildScene();
        // Calls loadStage directly rather than load, so the board can be checked in its raised,
        // paused state before begin brings the block in.
        h.stage.loadStage(Path.Combine(AppContext.BaseDirectory, "levels", "1-2.txt"));
        Assert.Equal(20f, h.stage.transform.position.y);
        Assert.True(h.stage.paused);
        Assert.Equal(14, h.stage.cubes.Count);
        Assert.Equal(0f, h.stage.cubes[cell(0, 0)].GetComponent<Renderer>().material.GetFloat("_GlowPower"));
        Assert.Equal(0f, h.stage.cubes[cell(7, 3)].GetComponent<Renderer>().material.GetFloat("_GlowPower"));
        Assert.Equal(new[] { "Combined mesh" }, h.stage.ground.GetComponentsInChildren<Renderer>().Select(r => r.gameObject.name));
        Assert.False(h.stage.isPadActive(cell(6, 0)));
        Assert.Equal(-1.25f, h.stage.cubes[cell(6, 0)].transform.localPosition.y, 4);
        Assert.Equal(cell(4, 4), h.stage.cubes[cell(4, 4)].GetComponent<Mover>().target);
        Vector3 block = h.blox.transform.localPosition;
        Assert.Equal(new Vector3(0.525f, 1.025f, 0f), block);
        // The camera's x trails the block's x by 7.875, at height 13 and depth -21.
        Assert.Equal(new Vector3(0.525f - 7.875f, 13f, -21f), Camera.main.transform.position);

        h.stage.begin();
        // 180 frames are enough for the board to settle at y 0, the block to become active and the
        // stage to unpause.
        Engine.RunFrames(180);
        Assert.Equal(0f, h.stage.transform.position.y);
        Assert.True(h.blox.activated);
        Assert.False(h.stage.paused);
        Assert.Equal("0,0 1,0", under(h));
    }

    [Fact]
    public void keysAndAxesRollTheBlock()
    {
        Host h = start(1, 1);
        play(h, "right");
        Assert.Equal("3,1 4,1", under(h));
        // An axis held at 0.8 for 60 frames must not roll the block, while one frame at -0.9
        // followed by release rolls it one step left.
        Input.SetAxis("Move Horizontal", 0.8f);
        Engine.RunFrames(60);
        Assert.Equal("3,1 4,1", under(h));
        Input.SetAxis("Move Horizontal", -0.9f);
        Engine.RunFrames(1);
        Input.SetAxis("Move Horizontal", 0f);
        Engine.RunFrames(60);
        Assert.Equal("1,1 2,1", under(h));
    }

    [Fact]
    public void draggingShowsTheJoystickAndRollsTheBlock()
    {
        Host h = start(1, 1);
        Vector3 centre = new Vector3(Host.screenWidth / 2f, Host.screenHeight / 2f, 0f);
        // A press over the pause button's rect must not show the joystick, and that press is
        // released before the next press at the screen centre.
        Input.SetMouse(h.stage.pauseRect.position, true);
        Engine.RunFrames(1);
        Assert.False(h.blox.joystick.activeSelf);
        Input.SetMouse(centre, false);
        Input.SetMouse(centre, true);
        Engine.RunFrames(1);
        Assert.True(h.blox.joystick.activeSelf);
        // A 20-pixel drag held for 30 frames leaves the block where it was, and the release 60
        // pixels right hides the joystick.
        Input.SetMouse(centre + new Vector3(20f, 0f, 0f), true);
        Engine.RunFrames(30);
        Assert.Equal("1,1 2,1", under(h));
        Input.SetMouse(centre + new Vector3(60f, 0f, 0f), false);
        Engine.RunFrames(1);
        Assert.False(h.blox.joystick.activeSelf);
        play(h, "drag right");
        Assert.Equal("3,1 4,1", under(h));
    }

    [Fact]
    public void rollingOffTheBoardBringsTheBlockBackToTheStart()
    {
        Host h = start(1, 1);
        // Right then up leaves the board, and the block is put back on the start cells and
        // activated again.
        play(h, "right", "up");
        Assert.Equal("1,1 2,1", under(h));
        Assert.True(h.blox.activated);
    }

    [Fact]
    public void coveringTheEndPadsSavesProgressAndShowsTheCompletedPanel()
    {
        Host h = start(1, 1);
        // Reset to 0 first, because PlayerPrefs keeps values between tests and a 1 left by an
        // earlier test would pass without this one saving.
        PlayerPrefs.SetInt("Level1Stage1", 0);
        play(h, "right", "right");
        Assert.Equal(1, PlayerPrefs.GetInt("Level1Stage1"));
        Assert.True(h.blox.completed);
        Assert.True(h.menu.stageCompletedPanel.activeSelf);
        Assert.Equal("colors", h.brain.background.animator.stateName);
        Assert.True(h.brain.blurPlane.activeSelf);
        Assert.Empty(h.stage.cubes);
        Assert.False(h.blox.gameObject.activeSelf);
    }

    [Fact]
    public void glassBreaksWhenLeftAndComesBackOnReset()
    {
        Host h = start(1, 2);
        // The first roll puts the block on 2,0. The second leaves that cell and the pad turns
        // inactive. Rolling back left drops the block to the start, which restores the pads at 2,0
        // and 3,0.
        play(h, "right");
        Assert.True(h.stage.isPadActive(cell(2, 0)));
        play(h, "right");
        Assert.False(h.stage.isPadActive(cell(2, 0)));
        play(h, "left");
        Assert.Equal("0,0 1,0", under(h));
        Assert.True(h.stage.isPadActive(cell(2, 0)));
        Assert.True(h.stage.isPadActive(cell(3, 0)));
    }

    [Fact]
    public void bridgeButtonRaisesTheBridge()
    {
        Host h = start(1, 2);
        play(h, "right", "right");
        // After two rolls the tile at 7,0 is expected at y -0.25, and a third roll lands the block
        // on 6,0 and 7,0.
        Assert.True(h.stage.isPadActive(cell(6, 0)));
        Assert.Equal(-0.25f, h.stage.cubes[cell(7, 0)].transform.position.y, 4);
        play(h, "right");
        Assert.Equal("6,0 7,0", under(h));
    }

    [Fact]
    public void teleportButtonCarriesTheBlockToItsPads()
    {
        Host h = start(1, 2);
        // Four rolls right end with the block on 0,3 and 1,3, the two cells the map links to 8,0,
        // as loadMapReadsTheShippedLevel checks.
        play(h, "right", "right", "right", "right");
        Assert.Equal("0,3 1,3", under(h));
        Assert.True(h.blox.activated);
    }

    [Fact]
    public void moverButtonSlidesTheMoverUnderTheBlocksWay()
    {
        Host h = start(1, 2);
        play(h, "right", "right", "right", "right", "right");
        // After five rolls the mover is expected at 4,3, the cell map.movers pairs with 4,4. The
        // stage's dictionary still keys the tile by 4,4 while its z position changes to -3.15.
        Assert.True(h.stage.moverAt(cell(4, 3)));
        Assert.Equal(-3.15f, h.stage.cubes[cell(4, 4)].transform.position.z, 4);
        play(h, "right");
        Assert.Equal("4,3 5,3", under(h));
        play(h, "right");
        Assert.True(h.blox.completed);
    }

    [Fact]
    public void backPausesOnceAndResumeUnpauses()
    {
        Host h = start(1, 1);
        play(h, "back");
        Assert.True(h.stage.paused);
        Assert.True(h.menu.pausedPanel.activeSelf);
        Assert.True(h.brain.blurPlane.activeSelf);
        Assert.Same(h.brain.musicMenu, h.brain.music.clip);
        Assert.Equal("colors", h.brain.background.animator.stateName);
        h.menu.pausedPanel.SetActive(false);
        // With the panel hidden by hand, back and pause must not reopen it while the stage is
        // already paused. Right must not move the block, as the cells checked after resume show.
        play(h, "back", "pause", "right");
        Assert.False(h.menu.pausedPanel.activeSelf);
        play(h, "resume");
        Assert.False(h.stage.paused);
        Assert.False(h.brain.blurPlane.activeSelf);
        Assert.Equal("1,1 2,1", under(h));
        play(h, "pause");
        Assert.True(h.menu.pausedPanel.activeSelf);
    }

    [Fact]
    public void quickHelpOpensAndBackSelectOrQuickHelpCloseIt()
    {
        Host h = start(1, 1);
        // Six open and close pairs run on one Host. Each round checks that right and pause are
        // ignored while help is open and that the block stays on its start cells.
        foreach (string open in new[] { "help", "quickhelp" })
            foreach (string close in new[] { "back", "select", "help" })
            {
                play(h, open, "right", "pause");
                Assert.True(h.stage.quickHelpActive);
                Assert.True(h.menu.quickHelpPanel.activeSelf);
                Assert.False(h.menu.pausedPanel.activeSelf);
                Assert.Equal("1,1 2,1", under(h));
                play(h, close);
                Assert.False(h.stage.quickHelpActive);
                Assert.False(h.stage.paused);
                Assert.False(h.menu.quickHelpPanel.activeSelf);
            }
    }

    [Fact]
    public void aFinishedLevelStaysPausedWhenQuickHelpCloses()
    {
        Host h = start(1, 1);
        play(h, "right", "right");
        // The coroutine is started directly because the finished stage takes no commands that
        // would open help. Closing help must leave the stage paused rather than resume play.
        h.stage.StartCoroutine(h.stage.quickHelp());
        play(h, "back");
        Assert.False(h.stage.quickHelpActive);
        Assert.True(h.stage.paused);
    }

    [Fact]
    public void loadingAnotherLevelReusesThePooledTiles()
    {
        Host h = start(1, 1);
        // The tiles are captured before switching levels, so object identity shows the pool hands
        // the same GameObjects back. Returning to 1-1 gives exactly the original set.
        GameObject[] tiles = h.stage.cubes.Values.ToArray();
        play(h, "load 1 2");
        Assert.Equal("0,0 1,0", under(h));
        Assert.Contains(tiles[0], h.stage.cubes.Values);
        play(h, "load 1 1");
        Assert.Equal(tiles.ToHashSet(), h.stage.cubes.Values.ToHashSet());
        Assert.Equal("1,1 2,1", under(h));
    }

    [Fact]
    public void blurPlaneRisesToTwentyAndFallsToZero()
    {
        Host h = start(1, 1);
        // Up 1 gives a blur size of 1, up 25 from there stops at 20, and down 30 stops at 0, read
        // back from the on-screen text.
        play(h, "blur up 1");
        Assert.Equal(1f, h.blurControl.GetComponent<Renderer>().material.GetFloat("_blurSizeXY"), 3);
        play(h, "blur up 25");
        Assert.EndsWith("Current value: 20", GUI.screenText);
        play(h, "blur down 30");
        Assert.EndsWith("Current value: 0", GUI.screenText);
    }

    [Fact]
    public void analyticsStartsWhenItsObjectStarts()
    {
        // Cleared first because the static projectId survives between tests, and one frame lets
        // the analytics object's Start run and set it again.
        UnityAnalytics.projectId = null;
        Host.buildScene();
        Engine.RunFrames(1);
        Assert.Equal("YOUR_UNITY_ANALYTICS_PROJECT_ID", UnityAnalytics.projectId);
    }

    [Fact]
    public void eachRollLandsOnTheCellsOfTheBlocksNextState()
    {
        Host h = start(1, 1);
        // Each pair is a command and the cells expected after it. The last roll returns to the
        // start cells 1,1 2,1, so the twelve rolls form a closed loop.
        string[][] rolls = {
            new[] { "right", "3,1 4,1" }, new[] { "left", "1,1 2,1" }, new[] { "down", "1,2 2,2 1,3 2,3" },
            new[] { "right", "3,2 3,3" }, new[] { "up", "3,0 3,1" }, new[] { "right", "4,0 5,0 4,1 5,1" },
            new[] { "down", "4,2 5,2" }, new[] { "up", "4,0 5,0 4,1 5,1" }, new[] { "left", "3,0 3,1" },
            new[] { "down", "3,2 3,3" }, new[] { "left", "1,2 2,2 1,3 2,3" }, new[] { "up", "1,1 2,1" },
        };
        foreach (string[] roll in rolls)
        {
            play(h, roll[0]);
            Assert.Equal(roll[1], under(h));
        }
    }

    [Fact]
    public void fourEndsAreWonFlatAndNotByTwo()
    {
        // Both Hosts load this same text. The first route ends on 5,1 and 5,2 without completing,
        // while the second, down, right, right, completes.
        string level = "1 2 2 1 1 1\n1 1 1 1 3 3\n1 1 1 1 3 3\n";
        Host h = custom(level);
        play(h, "right", "down");
        Assert.Equal("3,1 4,1 3,2 4,2", under(h));
        Assert.False(h.blox.completed);
        play(h, "right");
        Assert.Equal("5,1 5,2", under(h));
        Assert.False(h.blox.completed);
        h = custom(level);
        play(h, "down", "right", "right");
        Assert.True(h.blox.completed);
    }

    [Fact]
    public void hiddenBridgesAndMoversThatLeftDropTheBlock()
    {
        // In both levels the block ends back on the start cells 0,0 and 1,0, first with a link
        // line and then with a link plus a mover line.
        Host h = custom("2 2 6 6 1 1\n0 0 0 0 5 1\nlink 4,1 2,0 3,0\n");
        play(h, "right");
        Assert.Equal("0,0 1,0", under(h));
        h = custom("2 2 10 1 11 1\n0 0 0 0 0 0\nlink 2,0 4,0\nmover 4,0 4,1\n");
        play(h, "right", "right");
        Assert.Equal("0,0 1,0", under(h));
    }

    [Fact]
    public void loadMapReadsTheShippedLevel()
    {
        // Reads the file without building a scene. Cells past the grid's width or below zero are
        // expected to read as Empty rather than throw.
        Map map = Map.loadMap(Path.Combine(AppContext.BaseDirectory, "levels", "1-2.txt"));
        Assert.Equal(BloxType.MoverButton, map.getGrid(cell(2, 3)));
        Assert.Equal(BloxType.Empty, map.getGrid(cell(10, 0)));
        Assert.Equal(BloxType.Empty, map.getGrid(cell(0, -1)));
        Assert.Equal(new[] { cell(0, 3), cell(1, 3) }, map.connections[cell(8, 0)]);
        Assert.Equal(cell(4, 3), map.movers[cell(4, 4)]);
        Assert.Equal(new[] { cell(6, 3), cell(7, 3) }, map.getEnds());
    }
}
