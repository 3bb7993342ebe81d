// Example host: loads Belrilor.dll through the BepInEx replacement into a small world on the server, then runs each
// line of standard input as a console command and prints what the console shows.
using System.Collections.Generic;
using System.IO;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;

// BepInEx loads plug-ins from <game root>/BepInEx/plugins and writes their config under BepInEx/config.
string root = Path.Combine(Path.GetTempPath(), "belrilor-example-" + System.Guid.NewGuid().ToString("N"));
string plugins = Directory.CreateDirectory(Path.Combine(root, "BepInEx", "plugins")).FullName;
File.Copy(typeof(Belrilor.BelrilorPlugin).Assembly.Location, Path.Combine(plugins, "Belrilor.dll"));
Chainloader.Start(root);

// From here on the log goes to stderr, so stdout shows the console alone.
var stdout = System.Console.Out;
System.Console.SetOut(System.Console.Error);

// The language file the game's names come from.
foreach (var (word, text) in new[] { ("item_wood", "Wood"), ("item_finewood", "Fine wood"), ("item_stone", "Stone"),
             ("piece_chestwood", "Wood chest"), ("piece_chestprivate", "Personal chest") })
{
    Localization.s_words[word] = text;
}
Localization.Initialize();

// The session: this process is the server, and ZNet brings the world's ZDOs and the routed calls.
var net = new GameObject("ZNet").AddComponent<ZNet>();
net.m_isServer = true;

// Prefabs stay asleep under an inactive holder, as the game keeps them.
var holder = new GameObject("prefabs");
holder.SetActive(false);
var icon = Sprite.Create(new Texture2D(32, 32, TextureFormat.RGBA32, false), new Rect(0, 0, 32, 32), Vector2.zero, 100f);
var items = new List<GameObject>();
foreach (var (name, token) in new[] { ("Wood", "$item_wood"), ("FineWood", "$item_finewood"), ("Stone", "$item_stone") })
{
    var item = Prefab(name, typeof(ItemDrop));
    var shared = item.GetComponent<ItemDrop>().m_itemData.m_shared;
    shared.m_name = token;
    shared.m_icons = new[] { icon };
    shared.m_maxStackSize = 50;
    items.Add(item);
}
var chests = new[] { Chest("piece_chest_wood", "$piece_chestwood"), Chest("piece_chest_private", "$piece_chestprivate") };

// ObjectDB and ZNetScene read their lists when they wake.
var databases = new GameObject("_GameMain");
databases.SetActive(false);
databases.AddComponent<ObjectDB>().m_items.AddRange(items);
databases.AddComponent<ZNetScene>().m_prefabs.AddRange(chests);
databases.SetActive(true);

new GameObject("Game").AddComponent<Game>();
new GameObject("Minimap").AddComponent<Minimap>();
Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();

// The console registers its commands when it wakes; its output text is what the player reads.
var consoleObject = new GameObject("Console");
consoleObject.SetActive(false);
var console = consoleObject.AddComponent<Console>();
console.m_output = new GameObject("Output", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
consoleObject.SetActive(true);

// Two chests: one saved as a newer game saves (a byte array), one as an older one (a Base64 string).
Fill(chests[0], new Vector3(12f, 0f, 5f), false, (items[0], 20), (items[2], 8));
Fill(chests[1], new Vector3(-40f, 30f, -25f), true, (items[0], 7), (items[1], 3));

Time.RunFrame(0.1f);
int shown = 0;
string line;
while ((line = System.Console.In.ReadLine()) != null)
{
    console.TryRunCommand(line);
    for (int i = 0; i < 10; i++)
    {
        Time.RunFrame(0.1f);
    }

    string[] lines = console.m_output.text.Split('\n');
    for (; shown < lines.Length && console.m_output.text.Length > 0; shown++)
    {
        stdout.WriteLine(lines[shown]);
    }
}
Directory.Delete(root, true);

GameObject Prefab(string name, params System.Type[] components)
{
    var prefab = new GameObject(name);
    prefab.transform.SetParent(holder.transform, false);
    foreach (var type in components)
    {
        prefab.AddComponent(type);
    }
    return prefab;
}

GameObject Chest(string name, string pieceName)
{
    var chest = Prefab(name, typeof(ZNetView), typeof(Piece), typeof(Container));
    chest.GetComponent<Piece>().m_name = pieceName;
    return chest;
}

void Fill(GameObject prefab, Vector3 position, bool asString, params (GameObject item, int amount)[] contents)
{
    var container = Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<Container>();
    foreach (var (item, amount) in contents)
    {
        container.GetInventory().AddItem(item, amount);
    }
    container.Save(asString);
}
