/*
 * Stand-in for PlayerdexDll's access to the game's memory: instead of reading and writing the
 * memory of a running GTA V, it reads and writes the state that the stand-in game stubs/GTA5/GTA5.cpp
 * keeps in the folder GTA5 of the system temp directory.
 */
#include <cstdlib>
#include <filesystem>
#include <fstream>
#include <string>
#include <utility>
#include <vector>

static std::filesystem::path StateFolder()
{
    return std::filesystem::temp_directory_path() / "GTA5";
}

// Fills players with the online session's name and rid pairs; false when the game isn't running
// or is offline.
bool ReadSessionPlayers(std::vector<std::pair<std::string, int>>& players)
{
    std::ifstream session(StateFolder() / "session");
    if (!session)
    {
        return false;
    }
    std::string line;
    while (std::getline(session, line))
    {
        auto colon = line.rfind(':');
        if (colon != std::string::npos)
        {
            players.emplace_back(line.substr(0, colon), std::atoi(line.c_str() + colon + 1));
        }
    }
    return true;
}

// Puts text into the join slot, "" empties it; false when the game isn't running.
bool WriteJoinSlot(const std::string& text)
{
    if (!std::filesystem::exists(StateFolder()))
    {
        return false;
    }
    std::ofstream slot(StateFolder() / "joinslot");
    slot << text;
    return static_cast<bool>(slot);
}
