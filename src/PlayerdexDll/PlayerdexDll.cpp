/*
 * The native library behind Playerdex's Log players and Set to join buttons. GetPlayerList merges
 * the players of the game's online session into players.ini in the working directory, the file
 * MainWindow reads; WriteRID and FreeRID fill and empty the game's join slot. Each export returns
 * 1 or 0, which MainWindow's DllImport reads as bool.
 */
#include <algorithm>
#include <ctime>
#include <fstream>
#include <string>
#include <utility>
#include <vector>

#ifdef _WIN32
#define EXPORT extern "C" __declspec(dllexport)
#else
#define EXPORT extern "C"
#endif

// The game's memory, which stubs/GTA5/GameMemory.cpp stands in for.
bool ReadSessionPlayers(std::vector<std::pair<std::string, int>>& players);
bool WriteJoinSlot(const std::string& text);

namespace
{
    const char* const IniPath = "players.ini";
    bool ridWritten = false;

    // One ini section with its keys in file order; values are kept as written, so the escaped
    // notes that IniFile writes pass through unchanged.
    struct Section
    {
        std::string name;
        std::vector<std::pair<std::string, std::string>> keys;
    };

    std::string Trim(const std::string& text)
    {
        auto first = text.find_first_not_of(" \t\r");
        if (first == std::string::npos)
        {
            return "";
        }
        return text.substr(first, text.find_last_not_of(" \t\r") - first + 1);
    }

    // The first section holds the keys before any header and is written back without one.
    std::vector<Section> ReadIni()
    {
        std::vector<Section> sections(1);
        std::ifstream file(IniPath);
        std::string line;
        while (std::getline(file, line))
        {
            line = Trim(line);
            auto equals = line.find('=');
            if (line.size() > 1 && line.front() == '[' && line.back() == ']')
            {
                sections.push_back({ Trim(line.substr(1, line.size() - 2)), {} });
            }
            else if (equals != std::string::npos)
            {
                sections.back().keys.emplace_back(Trim(line.substr(0, equals)), Trim(line.substr(equals + 1)));
            }
        }
        return sections;
    }

    void WriteIni(const std::vector<Section>& sections)
    {
        std::ofstream file(IniPath);
        for (auto& section : sections)
        {
            bool header = &section != &sections.front();
            if (header)
            {
                file << '[' << section.name << "]\n";
            }
            for (auto& key : section.keys)
            {
                file << key.first << " = " << key.second << '\n';
            }
            if (header)
            {
                file << '\n';
            }
        }
    }

    void Set(Section& section, const std::string& key, const std::string& value)
    {
        for (auto& entry : section.keys)
        {
            if (entry.first == key)
            {
                entry.second = value;
                return;
            }
        }
        section.keys.emplace_back(key, value);
    }

    std::string Now()
    {
        std::time_t now = std::time(nullptr);
        char text[32];
        std::strftime(text, sizeof text, "%Y-%m-%d %H:%M:%S", std::localtime(&now));
        return text;
    }
}

// A player new to the file gets rid, firstLogged and lastLogged; one already there gets rid and
// lastLogged, keeping every other key and section as it was.
EXPORT int GetPlayerList()
{
    std::vector<std::pair<std::string, int>> online;
    if (!ReadSessionPlayers(online))
    {
        return 0;
    }
    auto sections = ReadIni();
    auto now = Now();
    for (auto& player : online)
    {
        auto found = std::find_if(sections.begin() + 1, sections.end(),
            [&](const Section& section) { return section.name == player.first; });
        if (found == sections.end())
        {
            sections.push_back({ player.first, { { "rid", "" }, { "firstLogged", now } } });
            found = sections.end() - 1;
        }
        Set(*found, "rid", std::to_string(player.second));
        Set(*found, "lastLogged", now);
    }
    WriteIni(sections);
    return 1;
}

EXPORT int WriteRID(int rid)
{
    if (!WriteJoinSlot(std::to_string(rid)))
    {
        return 0;
    }
    ridWritten = true;
    return 1;
}

EXPORT int FreeRID()
{
    if (!ridWritten)
    {
        return 0;
    }
    ridWritten = false;
    return WriteJoinSlot("") ? 1 : 0;
}
