// Namespaces imported by MainMenu (alvoro) and Mercenaries (ProjectV7.Inventory); nothing is
// used from either.
namespace alvoro
{
}

namespace ProjectV7.Inventory
{
}
