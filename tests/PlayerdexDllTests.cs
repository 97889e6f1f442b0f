/*
 * Drives three exports of PlayerdexDll.dll against a process started from build/GTA5, whose
 * arguments name the session's players as "name:rid", then checks the players.ini the DLL leaves
 * in the working directory. Each test gets a new temporary folder as that directory, so it starts
 * with no players.ini unless it writes one. The Game helper talks to the process one line at a
 * time: an empty line asks for the join slot and the reply is its contents. Exports are called
 * inside the using block while the game runs; after it the process has exited.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Playerdex;
using Xunit;

/// <summary>
/// Log players and Set to join through the built PlayerdexDll.dll, declared as MainWindow declares
/// it, with build/GTA5 as the game. The tests of one class run one after another, as they must,
/// since they share the stand-in's state.
/// </summary>
public class PlayerdexDllTests : IDisposable
{
    [DllImport("PlayerdexDll.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern bool WriteRID(int rid);
    [DllImport("PlayerdexDll.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern bool FreeRID();
    [DllImport("PlayerdexDll.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern bool GetPlayerList();

    /// <summary>
    /// Resolved from the test binaries' folder rather than the current directory, which the
    /// constructor changes.
    /// </summary>
    static readonly string GamePath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../build/GTA5"));

    /// <summary>
    /// Field initializers run before the constructor body, so this holds the directory from before
    /// the switch.
    /// </summary>
    readonly string _previousFolder = Environment.CurrentDirectory;
    readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    public PlayerdexDllTests()
    {
        Environment.CurrentDirectory = _folder;
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = _previousFolder;
        // Restoring the old directory first means the folder is no longer the working directory
        // when it is deleted with its contents.
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// The running stand-in game; ends it by closing its input.
    /// </summary>
    sealed class Game : IDisposable
    {
        readonly Process _process;

        public Game(params string[] players)
        {
            // Each player becomes its own argument; both streams are redirected so JoinSlot can
            // write requests and read replies.
            _process = Process.Start(new ProcessStartInfo(GamePath, players) { RedirectStandardInput = true, RedirectStandardOutput = true });
            // Its first answer means its state is in place.
            JoinSlot();
        }

        public string JoinSlot()
        {
            _process.StandardInput.WriteLine();
            // Blocks until the process answers with one line.
            return _process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // Closing input ends the process, and waiting for the exit means later calls see no
            // running game.
            _process.StandardInput.Close();
            _process.WaitForExit();
            _process.Dispose();
        }
    }

    static IniFile LoadPlayers()
    {
        var file = new IniFile();
        file.Load("players.ini", false);
        return file;
    }

    [Fact]
    public void LogPlayersAddsNewPlayersAndKeepsNotesFavAndFirstLogged()
    {
        using (new Game("a_b:111", "Cd:222"))
        {
            Assert.True(GetPlayerList());
        }
        var file = LoadPlayers();
        // Sections come back in file order, so this also checks that new players are appended.
        Assert.Equal(new[] { "a_b", "Cd" }, file.Select(entry => entry.Key));
        Assert.Equal(111, file["a_b"]["rid"].ToInt(0));
        Assert.Equal(222, file["Cd"]["rid"].ToInt(0));
        var firstLogged = file["a_b"]["firstLogged"].ToString();
        Assert.NotEmpty(firstLogged);
        // On a player's first logging both timestamps get the same value.
        Assert.Equal(firstLogged, file["a_b"]["lastLogged"].ToString());
        Assert.NotEmpty(file["Cd"]["firstLogged"].ToString());
        Assert.Equal(file["Cd"]["firstLogged"].ToString(), file["Cd"]["lastLogged"].ToString());

        // The setter escapes the line breaks, keeping the note on one line of the file; the
        // semicolon checks it is kept as text.
        file["a_b"]["notes"] = "first line\r\nsecond; line";
        file["a_b"]["fav"] = true;
        // Overwritten so the second session must visibly replace it.
        file["a_b"]["lastLogged"] = "long ago";
        file.Save("players.ini", FileMode.Create);

        using (new Game("a_b:111", "Cd:222", "Ef:333"))
        {
            Assert.True(GetPlayerList());
        }
        file = LoadPlayers();
        Assert.Equal(new[] { "a_b", "Cd", "Ef" }, file.Select(entry => entry.Key));
        Assert.Equal("first line\r\nsecond; line", file["a_b"]["notes"].ToString());
        Assert.True(file["a_b"]["fav"].ToBool(false));
        Assert.Equal(firstLogged, file["a_b"]["firstLogged"].ToString());
        Assert.NotEqual("long ago", file["a_b"]["lastLogged"].ToString());
        Assert.NotEmpty(file["a_b"]["lastLogged"].ToString());
        Assert.Equal(333, file["Ef"]["rid"].ToInt(0));
    }

    [Fact]
    public void LogPlayersReadsCrlfFilesAndChangesOnlyTheSessionsPlayers()
    {
        // A CRLF file whose value holds "=" and an escaped line break; "Old" takes no part in the
        // session.
        File.WriteAllText("players.ini", "[Old]\r\nrid = 5\r\nnotes = a = b\\nc\r\n\r\n[a]\r\nrid = 1\r\n");
        using (new Game("a:2"))
        {
            Assert.True(GetPlayerList());
        }
        var file = LoadPlayers();
        Assert.Equal(new[] { "Old", "a" }, file.Select(entry => entry.Key));
        Assert.Equal(5, file["Old"]["rid"].ToInt(0));
        Assert.Equal("a = b\nc", file["Old"]["notes"].ToString());
        // A key that was never written reads as an empty string, so "Old" got no timestamp.
        Assert.Equal("", file["Old"]["lastLogged"].ToString());
        Assert.Equal(2, file["a"]["rid"].ToInt(0));
        Assert.NotEmpty(file["a"]["lastLogged"].ToString());
    }

    [Fact]
    public void LogPlayersFailsWithoutAnOnlineSessionOrGame()
    {
        File.WriteAllText("players.ini", "[a]\nrid = 1\n");
        using (new Game())
        {
            Assert.False(GetPlayerList());
        }
        Assert.False(GetPlayerList());
        // A failed call must leave the file byte for byte as written.
        Assert.Equal("[a]\nrid = 1\n", File.ReadAllText("players.ini"));
    }

    [Fact]
    public void SetToJoinFillsAndEmptiesTheJoinSlot()
    {
        using (var game = new Game("a:1"))
        {
            // The slot holds the id as decimal text.
            Assert.True(WriteRID(1234));
            Assert.Equal("1234", game.JoinSlot());
            Assert.True(FreeRID());
            Assert.Equal("", game.JoinSlot());
            // Emptying an already empty slot reports false.
            Assert.False(FreeRID());
        }
        Assert.False(WriteRID(1234));
    }
}
