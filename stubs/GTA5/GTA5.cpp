/*
 * Stand-in for the game (GTA V), which is not rebuilt here: a program named GTA5, so that
 * MainWindow's GtaRunning() finds its process, holding only what PlayerdexDll reads and writes.
 * "GTA5 name:rid [name:rid ...]" is running in an online session with those players; "GTA5" alone
 * is running but offline. While it runs, its state is the folder GTA5 in the system temp directory:
 * the file session lists the session's players as name:rid lines (no file when offline) and the
 * file joinslot holds the join slot. Each line read from standard input prints what the join slot
 * holds; at end of input the state is removed and the program exits.
 */
#include <filesystem>
#include <fstream>
#include <iostream>
#include <string>

int main(int argc, char* argv[])
{
    auto state = std::filesystem::temp_directory_path() / "GTA5";
    std::filesystem::remove_all(state);
    std::filesystem::create_directories(state);
    std::ofstream(state / "joinslot");
    if (argc > 1)
    {
        std::ofstream session(state / "session");
        for (int i = 1; i < argc; i++)
        {
            session << argv[i] << '\n';
        }
    }
    std::string line;
    while (std::getline(std::cin, line))
    {
        std::ifstream slot(state / "joinslot");
        std::string rid;
        std::getline(slot, rid);
        std::cout << rid << std::endl;
    }
    std::filesystem::remove_all(state);
    return 0;
}
