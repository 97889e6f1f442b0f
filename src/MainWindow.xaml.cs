/*
 * Keeps a list of players read from an ini file in the working directory and shows it in a list
 * box split into an all-players tab and a favourites tab, with details, notes and a cached picture
 * for the chosen entry. The two static lists share PlayerInfo objects: LoadIni puts every entry in
 * players and the fav-marked ones in favourites too, so a change made through either list is seen
 * in both. Handlers pick the list from _activeTab and use PlayerList.SelectedIndex as an index
 * into it, which holds only while the rows are in the same order as that list, as LoadIni and
 * RefreshList build them. Saving notes or toggling a favourite reloads the ini, changes one key
 * and writes the whole file back. Logging players and setting or freeing the join ID go through
 * the native DLL, with _ridInjected and _currentlySetRid recording what has been written.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Playerdex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One ini section: LoadIni takes the section name as name and fills the other fields from
        /// its keys, keeping both dates as the stored strings.
        /// </summary>
        public class PlayerInfo
        {
            public string name { get; set; }
            public int rid { get; set; }
            public string firstLogged { get; set; }
            public string lastLogged { get; set; }
            public string notes { get; set; }
            public bool favourite { get; set; }
        }
        
        /*GTA MEMORY METHODS ||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||*/

        [DllImport("PlayerdexDll.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool WriteRID(int rid);
        /// <summary>
        /// Undoes a WriteRID; closeButton_Click and ridJoinBtn_Click call it only while
        /// _ridInjected is true.
        /// </summary>
        [DllImport("PlayerdexDll.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool FreeRID();
        /// <summary>
        /// Returns false when there is no online session to read, judging by the message
        /// logPlayerBtn_Click shows; after it succeeds, that handler reloads players.ini to show
        /// the result.
        /// </summary>
        [DllImport("PlayerdexDll.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool GetPlayerList();

        /// <summary>
        /// Tab ids stored in _activeTab, which every handler checks to choose between favourites
        /// and players.
        /// </summary>
        const int AllPlayers = 0;
        const int FavPlayers = 1;
        static int _activeTab = AllPlayers;

        /// <summary>
        /// Both lists hold the same PlayerInfo objects, so favourites is a subset of players by
        /// reference, not a copy.
        /// </summary>
        static List<PlayerInfo> players = new List<PlayerInfo>();
        static List<PlayerInfo> favourites = new List<PlayerInfo>();

        /// <summary>
        /// _currentlySetRid is 0 whenever nothing is written; UpdateDetails compares each shown rid
        /// with it to label the join button.
        /// </summary>
        static bool _ridInjected = false;
        static int _currentlySetRid = 0;
        /// <summary>
        /// Row whose details are shown, which Favourite, SaveNotes and the picture buttons fall
        /// back to when the list box has no selection.
        /// </summary>
        static int _lastSelected = 0;

        /// <summary>
        /// Character slot numbers, used both in the cache file name and in the download path.
        /// </summary>
        const int Mp1 = 0;
        const int Mp2 = 1;
        
        public MainWindow()
        {
            InitializeComponent();
            // The mugshot folder must exist before any download, since FetchOnlineMugshot saves
            // straight into it.
            if (!Directory.Exists(_mugshotFolder))
            {
                Directory.CreateDirectory(_mugshotFolder);
            }
            // LoadIni returns at once when the file is missing, so the first run starts with an
            // empty list.
            LoadIni(_filepath);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so both paths are set when the
        /// constructor uses them; they depend on the working directory, not on where the executable
        /// is.
        /// </summary>
        readonly string _filepath = $"{Environment.CurrentDirectory}\\players.ini";
        readonly string _mugshotFolder = $"{Environment.CurrentDirectory}\\mugshots";

        readonly SolidColorBrush DimGreen = new SolidColorBrush(Color.FromArgb(255, 94, 139, 114));
        readonly SolidColorBrush InactiveBlue = new SolidColorBrush(Color.FromArgb(255, 71, 89, 126));
        readonly SolidColorBrush InactiveTab = new SolidColorBrush(Color.FromArgb(255, 167, 175, 194));
        readonly SolidColorBrush TextColour = new SolidColorBrush(Color.FromArgb(255, 219, 230, 253));
        readonly SolidColorBrush FavouriteHeart = new SolidColorBrush(Color.FromArgb(255, 245, 71, 72));

        /// <summary>
        /// Tab buttons pass false so only their text changes and their border is kept.
        /// </summary>
        void SetButtonActive(Button btn, Boolean ChangeBorder)
        {
            if (ChangeBorder == true)
            {
                btn.BorderBrush = DimGreen;
            }
            btn.Foreground = DimGreen;
            btn.FontWeight = FontWeights.SemiBold;
        }
        void SetButtonInactive(Button btn)
        {
            btn.Foreground = InactiveBlue;
            btn.BorderBrush = InactiveBlue;
            btn.FontWeight = FontWeights.Regular;
        }

        /*CONTROLLER METHODS ||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||*/

        private void PlayerList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var index = PlayerList.SelectedIndex;
            // A double-click on empty space in the list box leaves SelectedIndex at -1.
            if(index == -1)
            {
                return;
            }
            _lastSelected = index;
            MakeVisible(new List<Button>() { Mp1Btn, Mp2Btn, RidJoinBtn});
            SetButtonActive(Mp1Btn, true);
            SetButtonInactive(Mp2Btn);
            NotesSavedLabel.Visibility = Visibility.Hidden;
            // The button is reached through Application.Current.MainWindow, which is this same
            // window when it is the application's main window.
            var favouriteBtn = ((MainWindow)Application.Current.MainWindow)?.FavouriteBtn;
            if (favouriteBtn == null)
            {
                throw new NullReferenceException("favouriteBtn was null");
            }
            if(_activeTab == FavPlayers) 
            {
                MakeVisible(new List<Button>() { favouriteBtn, SaveNotesBtn});
                UpdateDetails(index, favourites);
                // The picture always starts at slot MP1, matching the button states set above.
                UpdateMugshot(favourites, index, Mp1);
            }
            else
            {
                MakeVisible(new List<Button>() { favouriteBtn, SaveNotesBtn });
                UpdateDetails(index, players);
                UpdateMugshot(players, index, Mp1);
            }
        }

        void MakeVisible(List<Button> buttons)
        {
            foreach(var btn in buttons)
            {
                btn.Visibility = Visibility.Visible;
            }
        }

        void MakeHidden (List<Button> buttons)
        {
            foreach (var btn in buttons)
            {
                btn.Visibility = Visibility.Hidden;
            }
        }

        private void saveNotes_Click(object sender, RoutedEventArgs e)
        {
            SaveNotes(NotesBox.Text);
            NotesSavedLabel.Visibility = Visibility.Visible;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            if(_ridInjected == true)
            {
                // Releases the written ID through the DLL before Environment.Exit ends the
                // process.
                FreeRID();
            }
            Environment.Exit(0);
        }

        private void drag_mousedown(object sender, RoutedEventArgs e)
        {
            // With WindowStyle None there is no title bar, so this top button lets the window be
            // dragged.
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.DragMove();
            }
        }

        private void MinimizeBtn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void favBtn_Click(object sender, RoutedEventArgs e)
        {
            // May be -1 after the list was rebuilt; Favourite then uses _lastSelected.
            var index = PlayerList.SelectedIndex;
            if(_activeTab == FavPlayers)
            {
                Favourite(index, favourites);
            }
            else
            {
                Favourite(index, players);
            }
        }

        //UPDATE DISPLAY||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||

        void UpdateDisplay(List<PlayerInfo> list)
        {
            // Shows the first entry of the list; SwitchTab calls it after clearing the rows, when
            // nothing is selected yet.
            if(list.Count == 0)
            {
                return;
            }
            // A WPF Label treats a single underscore as an access-key marker and hides it, so
            // doubling shows names like a_b as written.
            NameLabel.Content = "Name: " + list.ElementAt(0).name.Replace("_", "__");
            RidLabel.Content = "Rockstar ID: " + list.ElementAt(0).rid.ToString();
            FirstSeenLabel.Content = "First seen: " + list.ElementAt(0).firstLogged;
            LastSeenLabel.Content = "Last Seen: " + list.ElementAt(0).lastLogged;
            NotesBox.Text = list.ElementAt(0).notes;
        }

        void UpdateMugshot(List<PlayerInfo> list, int index, int characterSlot)
        {
            if (list.Count == 0)
            {
                return;
            }
            // -1 means no selection and falls back to the first entry, so a list of one or more
            // always shows a picture.
            if(index == -1)
            {
                index = 0;
            }
            var rid = list.ElementAt(index).rid;
            // Cache name is rid and slot, for example rid 12345 in slot 1 gives 12345_1.png.
            var filepath = $"{_mugshotFolder}\\{rid}_{characterSlot}.png";
            if (!File.Exists(filepath))
            {
                // The download runs on its own thread and sets Mugshot when done; the returned
                // value is not used.
                FetchOnlineMugshot(rid, characterSlot);
            }
            else
            {
                Mugshot.Source = FetchLocalMugshot(rid, characterSlot);
            }
        }

        private void allPlayersTabBtn_Click(object sender, RoutedEventArgs e)
        {
            SwitchTab(AllPlayers, players);
        }

        private void favPlayersTabBtn_Click(object sender, RoutedEventArgs e)
        {
            SwitchTab(FavPlayers, favourites);
        }

        private void nameLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Copies the shown name as stored, without the "Name: " prefix and the doubled
            // underscores, or an empty text when no player is shown; the title and
            // selected-player labels also route here.
            Clipboard.SetText(NameLabel.Content?.ToString().Substring("Name: ".Length).Replace("__", "_") ?? string.Empty);
        }

        private void ridLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Clipboard.SetText(RidLabel.Content?.ToString().Substring("Rockstar ID: ".Length) ?? string.Empty);
        }

        private void logPlayerBtn_Click(object sender, RoutedEventArgs e)
        {
            // Order matters: the process check comes first, then the DLL reads the session, then
            // the file is reloaded to refresh both lists and the rows.
            if (!GtaRunning())
            {
                MessageBox.Show("GTA isn't running", "Error", MessageBoxButton.OK);
                return;
            }
            if(GetPlayerList() == false)
            {
                MessageBox.Show("Please join an online session to log players", "Error", MessageBoxButton.OK);
                return;
            }
            // The shown player is found again by name after the reload, since favourites come
            // back in file order rather than in the order they were added.
            var shown = (_activeTab == FavPlayers ? favourites : players).ElementAtOrDefault(_lastSelected)?.name;
            LoadIni(_filepath);
            // LoadIni lists every player, so the favourites tab gets its own rows back.
            if (_activeTab == FavPlayers)
            {
                PlayerList.Items.Clear();
                RefreshList(favourites);
            }
            _lastSelected = (_activeTab == FavPlayers ? favourites : players).FindIndex(p => p.name == shown);
            MessageBox.Show("Players successfully logged", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        private void mp1Btn_Click(object sender, RoutedEventArgs e)
        {
            SetButtonActive(Mp1Btn, true);
            SetButtonInactive(Mp2Btn);
            var index = PlayerList.SelectedIndex;
            // After the rows were rebuilt, the row whose details are shown is used.
            if(index == -1)
            {
                index = _lastSelected;
            }
            if(_activeTab == FavPlayers)
            {
                UpdateMugshot(favourites, index, Mp1);
            }
            else
            {
                UpdateMugshot(players, index, Mp1);
            }
        }

        private void mp2Btn_Click(object sender, RoutedEventArgs e)
        {
            SetButtonActive(Mp2Btn, true);
            SetButtonInactive(Mp1Btn);
            var index = PlayerList.SelectedIndex;
            // After the rows were rebuilt, the row whose details are shown is used.
            if(index == -1)
            {
                index = _lastSelected;
            }
            if (_activeTab == FavPlayers)
            {
                UpdateMugshot(favourites, index, Mp2);
            }
            else
            {
                UpdateMugshot(players, index, Mp2);
            }
        }

        /// <summary>
        /// The rows are cleared first and rebuilt by RefreshList from the chosen list, so
        /// SelectedIndex keeps matching indexes in that list.
        /// </summary>
        void SwitchTab(int tab, List<PlayerInfo> list)
        {
            _activeTab = tab;
            NotesSavedLabel.Visibility = Visibility.Hidden;
            PlayerList.Items.Clear();
            switch (tab)
            {
                case AllPlayers:
                    SetButtonActive(AllPlayersTabBtn, false);
                    SetButtonInactive(FavPlayersTabBtn);
                    FavPlayersTabBtn.Foreground = InactiveTab;
                    NotesBox.IsReadOnly = false;
                    MakeVisible(new List<Button>() { FavouriteBtn, SaveNotesBtn});
                    if(PlayerList.Items.Count == 0)
                    {
                        MakeHidden(new List<Button>() { SaveNotesBtn, FavouriteBtn });
                    }
                    break;

                case FavPlayers:
                    SetButtonActive(FavPlayersTabBtn, false);
                    SetButtonInactive(AllPlayersTabBtn);
                    AllPlayersTabBtn.Foreground = InactiveTab;
                    // On the favourites tab the heart and save buttons stay hidden until a row is
                    // double-clicked.
                    MakeHidden(new List<Button>() { SaveNotesBtn, FavouriteBtn });
                    NotesBox.IsReadOnly = false;
                    break;
            }
            RefreshList(list);
            // With an empty list UpdateDisplay and UpdateMugshot both return early, so the
            // previous details and picture stay on screen.
            UpdateDisplay(list);
            UpdateMugshot(list, 0, Mp1);
            _lastSelected = 0;
        }

        /// <summary>
        /// Adds one row per entry in list order, with a heart after favourite names, so row i is
        /// list[i].
        /// </summary>
        void RefreshList(List<PlayerInfo> list)
        {
            foreach(var player in list)
            {
                if(player.favourite == true)
                {
                    PlayerList.Items.Add(player.name + " ♥");
                }
                else
                {
                    PlayerList.Items.Add(player.name);
                }
            }
        }


        /*INI & MUGSHOT METHODS ||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||*/

        void SaveNotes(string note)
        {
            // The file is reloaded so the rewrite keeps every other section and key as it is on
            // disk.
            var file = new IniFile();
            file.Load(_filepath, false);

            List<PlayerInfo> list;
            if (_activeTab == FavPlayers)
            {
                list = favourites;
            }
            else
            {
                list = players;
            }

            // The index points into the active tab's list; when the rows were rebuilt and the
            // selection lost, the last double-clicked row is used, as Favourite does.
            var index = PlayerList.SelectedIndex;
            if (index == -1)
            {
                index = _lastSelected;
            }
            var name = list.ElementAt(index).name;
            // Sections are keyed by player name, so the name is what links this entry to its
            // stored notes.
            file[name]["notes"] = note;
            // Updating the shared object keeps the note visible from both tabs without reloading.
            list.ElementAt(index).notes = note;

            // FileMode.Create truncates, so the saved file is exactly the loaded data with the new
            // note.
            file.Save(_filepath, FileMode.Create);
        }

        void Favourite(int index, List<PlayerInfo> list)
        {
            var file = new IniFile();
            file.Load(_filepath, false);

            // The selection is lost when the rows are rebuilt, so the last double-clicked row is
            // used instead.
            if (index == -1)
            {
                index = _lastSelected;
            }

            string name = list.ElementAt(index).name;
            var curStatus = list.ElementAt(index).favourite;
            // Flipping the flag on the shared object changes it in players and favourites alike;
            // the ini stores the new value as fav.
            list.ElementAt(index).favourite = !curStatus;
            file[name]["fav"] = !curStatus;
            if (curStatus == true)
            {
                // Remove matches by reference, which works because favourites holds the same
                // objects as players.
                favourites.Remove(list.ElementAt(index));
                FavouriteBtn.Foreground = TextColour;
            }
            else
            {
                favourites.Add(list.ElementAt(index));
                FavouriteBtn.Foreground = FavouriteHeart;
            }
            
            PlayerList.Items.Clear();
            RefreshList(list);
            if(_activeTab == FavPlayers)
            {
                // On the favourites tab the entry was just removed, so the row before it is shown,
                // for example removing row 2 shows row 1; removing row 0 gives -1, where
                // UpdateDetails does nothing and UpdateMugshot shows the first entry.
                UpdateDetails(index-1, list);
                UpdateMugshot(list, index-1, Mp1);
                // The heart and save buttons act on the shown row next; with no row shown they
                // hide until a row is double-clicked.
                _lastSelected = index-1;
                if(_lastSelected == -1)
                {
                    MakeHidden(new List<Button>() { SaveNotesBtn, FavouriteBtn });
                }
            }
            else
            {
                UpdateDetails(index, list);
                _lastSelected = index;
            }
            file.Save(_filepath, FileMode.Create);
        }

        FormatConvertedBitmap FetchOnlineMugshot(int rid, int mp)
        {
            // The remote path is built from the rid and the character slot, the same pair used for
            // the cache file name.
            string url = $"https://prod.cloud.rockstargames.com/members/sc/8198/{rid}/publish/gta5/mpchars/{mp}.png";
            using var client = new WebClient();
            try
            {
                var mugshot = $"{_mugshotFolder}\\{rid}_{mp}.png";
                // Runs on a separate thread, so every change to controls goes through
                // Dispatcher.Invoke.
                void downloadStart()
                {
                    client.DownloadFileAsync(new Uri(url), mugshot);
                    // DownloadFileAsync returns at once; polling IsBusy every millisecond keeps
                    // this thread waiting until the transfer ends, showing the downloading label
                    // meanwhile.
                    while (client.IsBusy)
                    {
                        Thread.Sleep(1);
                        Dispatcher.Invoke(new Action(delegate {
                            DownloadLabel.Visibility = Visibility.Visible;
                            NoMugshotLabel.Visibility = Visibility.Hidden;
                            Mugshot.Source = null;
                        }));
                    }
                    Dispatcher.Invoke(new Action(delegate {
                        DownloadLabel.Visibility = Visibility.Hidden;
                        NoMugshotLabel.Visibility = Visibility.Hidden; //because the label doesn't display if it gets toggled right after download is done
                        // Once the transfer ends, the picture is read from the cache file just
                        // written, through the same path as a cache hit.
                        Mugshot.Source = FetchLocalMugshot(rid, mp);
                    }));
                }
                Thread t = new Thread(downloadStart);
                t.Start();
                // Set on the UI thread right after the thread starts; the worker's first Invoke
                // hides it again.
                NoMugshotLabel.Visibility = Visibility.Visible;
                return null;
            }
            catch
            {
                NoMugshotLabel.Visibility = Visibility.Visible;
                return null;
            }
        }

        FormatConvertedBitmap FetchLocalMugshot(int rid, int mp)
        {
            //https://stackoverflow.com/questions/33384126/how-to-load-an-36-bit-dpx-image-in-a-wpf-image-control
            var mugshot = $"{_mugshotFolder}\\{rid}_{mp}.png";
            // Hidden first and shown again only if loading fails, so a stale label from an earlier
            // player is cleared.
            NoMugshotLabel.Visibility = Visibility.Hidden;
            BitmapImage mug;
            try
            {
                mug = new BitmapImage(new Uri(mugshot));
            }
            catch
            {
                NoMugshotLabel.Visibility = Visibility.Visible;
                return null;
            }
            // Converts to 24-bit BGR, which drops any alpha channel of the PNG.
            return new FormatConvertedBitmap(
                        mug,
                        PixelFormats.Bgr24, null, 0.0);
            }

        void LoadIni(string filename)
        {
            if(File.Exists(filename) == false)
            {
                return;
            }

            var file = new IniFile();
            file.Load(filename, false);

            // Both lists and the rows are cleared before refilling, so repeated calls, as from
            // logPlayerBtn_Click, never leave duplicates.
            players.Clear();
            favourites.Clear();
            PlayerList.Items.Clear();
            foreach(var entry in file)
            {   
                PlayerInfo player = new PlayerInfo();
                // Entries with an empty section name are skipped and never become players.
                if(entry.Key == "")
                {
                    continue;
                }
                player.name = entry.Key;
                player.rid = entry.Value["rid"].ToInt(0);
                player.firstLogged = entry.Value["firstLogged"].ToString();
                player.lastLogged = entry.Value["lastLogged"].ToString();
                player.notes = entry.Value["notes"].ToString();
                player.favourite = entry.Value["fav"].ToBool(false);
                if (player.favourite == true)
                {
                    // The same object goes into favourites and then players, keeping the
                    // shared-reference rule the other methods rely on.
                    favourites.Add(player);
                    PlayerList.Items.Add(player.name + " ♥");
                }
                else
                {
                    PlayerList.Items.Add(player.name);
                }
                players.Add(player);
            }
        }

        /// <summary>
        /// Fills the detail labels, join button and heart for one entry; -1 means no selection and
        /// changes nothing.
        /// </summary>
        void UpdateDetails(int index, List<PlayerInfo> list)
        {
            if (index == -1)
            {
                return;
            }
            var name = list.ElementAt(index).name;
            int rid = list.ElementAt(index).rid;
            var firstLogged = list.ElementAt(index).firstLogged;
            var lastLogged = list.ElementAt(index).lastLogged;
            var notes = list.ElementAt(index).notes;
            bool favourite = list.ElementAt(index).favourite;
            NameLabel.Content = "Name: " + name.Replace("_", "__");
            RidLabel.Content = "Rockstar ID: " + rid.ToString();
            FirstSeenLabel.Content = "First seen: " + firstLogged;
            LastSeenLabel.Content = "Last Seen: " + lastLogged;
            NotesLabel.Content = "Notes:";
            NotesBox.Text = notes;
            // When no ID is written _currentlySetRid is 0, so the orange "RID is set" state shows
            // only for the written player.
            if(rid == _currentlySetRid)
            {
                RidJoinBtn.Foreground = Brushes.Orange;
                RidJoinBtn.BorderBrush = Brushes.Orange;
                RidJoinBtn.Content = "RID is set";
            }
            else
            {
                SetButtonActive(RidJoinBtn, true);
                RidJoinBtn.Content = "Set to join";
            }
            if (favourite == true)
            {
                FavouriteBtn.Foreground = FavouriteHeart;
            }
            else
            {
                FavouriteBtn.Foreground = TextColour;
            }
            NotesBox.Text = "";

            //for some reason the textbox randomly gets emptied, so only update it when notes != ""
            if(notes == "")
            {
                return;
            }
            NotesBox.Text = "";
            NotesBox.Text = notes;
        }

        /// <summary>
        /// The process name is given without the .exe extension, as GetProcessesByName expects.
        /// </summary>
        static bool GtaRunning()
        {
            var proc = Process.GetProcessesByName("GTA5");
            if (proc.Length == 0)
            {
                return false;
            }
            return true;
        }

        private void ridJoinBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!GtaRunning())
            {
                MessageBox.Show("GTA isn't running", "Error", MessageBoxButton.OK);
                return;
            }
            // The DLL call is skipped when nothing is selected, since the rid comes from the
            // selected row.
            var index = PlayerList.SelectedIndex;
            if(index == -1)
            {
                return;
            }
            List<PlayerInfo> list;
            if (_activeTab == FavPlayers)
            {
                list = favourites;
            }
            else
            {
                list = players;
            }
            var rid = list.ElementAt(index).rid;
            // First press: writes the rid and records it, so the next press on the same player
            // frees it and another player prompts.
            if (_ridInjected == false)
            {
                if (WriteRID(rid) == false)
                {
                    MessageBox.Show("Failed To Write RID");
                    return;
                    
                }
                else
                {
                    _ridInjected = true;
                    RidJoinBtn.Foreground = Brushes.Orange;
                    RidJoinBtn.BorderBrush = Brushes.Orange;
                    _currentlySetRid = rid;
                    RidJoinBtn.Content = "RID is set";
                    MessageBox.Show("RID set. You can now go to PAUSE > ONLINE > Crews > Suggested Crews > (select any crew) > View Members " +
                        "> (in the crew members list, select anyone online) > Join Game", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
            if(_ridInjected == true)
            {
                if(rid != _currentlySetRid)
                {
                    MessageBoxResult confirm = MessageBox.Show("Another RID is already set. Do you want to free it and set this one instead?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                    // On Yes the old ID is freed before the new one is written, and the recorded
                    // rid follows the new player.
                    if(confirm == MessageBoxResult.Yes)
                    {
                        FreeRID();
                        _ridInjected = true;
                        _currentlySetRid = rid;
                        RidJoinBtn.Foreground = Brushes.Orange;
                        RidJoinBtn.BorderBrush = Brushes.Orange;
                        RidJoinBtn.Content = "RID is set";
                        if (WriteRID(_currentlySetRid) == false)
                        {
                            // The old ID is already freed, so nothing is written any more.
                            _ridInjected = false;
                            _currentlySetRid = 0;
                            SetButtonActive(RidJoinBtn, true);
                            RidJoinBtn.Content = "Set to join";
                            MessageBox.Show("Failed To Write RID");
                        }
                    }
                    return;
                }
                // Same player pressed again: the ID is freed and the state reset to nothing
                // written, so the button works as a toggle.
                if(FreeRID() == false)
                {
                    MessageBox.Show("Failed to free memory/unset RID");
                    return;
                }
                _ridInjected = false;
                SetButtonActive(RidJoinBtn, true);
                _currentlySetRid = 0;
                RidJoinBtn.Content = "Set to join";
                return;
            }
        }
    }
}
