/*
 * The place phrases SaveRepairText builds its lines from: where the player's boat or house is, the
 * place an item was saved in, and where on the map a position lies, told by the nearest port.
 * Phrases start with a capital; the text lowers it where a phrase goes mid-sentence.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenraVo.Runtime
{
    internal static class SavePlaces
    {
        /// <summary>
        /// How far from a port, on the ground, a place still counts as near it.
        /// </summary>
        private const float NearDistance = 500f;

        /// <summary>
        /// The boat or house whose items loaded, as in "aboard the Dhow" or "in the Warehouse".
        /// </summary>
        public static string PlayerPlace(SaveableObject owner)
        {
            if (owner == null)
            {
                return "in a boat or house";
            }
            return (ModOrigins.IsBoat(owner) ? "aboard the " : "in the ") + ModOrigins.ObjectName(owner.name);
        }

        /// <summary>
        /// The heading for the items kept in the same place: the inventory, a saved object named by
        /// its origin or by the object still in the game, or the map.
        /// </summary>
        public static string Of(SavedItem item, IList<RemovedObject> removedObjects)
        {
            switch (item.Place)
            {
                case SavedItemPlace.Inventory:
                    return "In the inventory";
                case SavedItemPlace.Object:
                    RemovedObject removed = removedObjects.FirstOrDefault(entry => entry.SaveIndex == item.ParentObject);
                    string name = removed != null && removed.Origin != null ? removed.Origin.Name : LiveObjectName(item.ParentObject);
                    return name != null ? "In the " + name : "In saved object " + item.ParentObject;
                default:
                    return NearOrAtSea(item.Position);
            }
        }

        /// <summary>
        /// "Near" the closest port within NearDistance, else "At sea".
        /// </summary>
        public static string NearOrAtSea(Vector3 position)
        {
            Port port = NearestPort(position);
            return port != null && Apart(port.transform.position, position) <= NearDistance ? "Near " + PortName(port) : "At sea";
        }

        /// <summary>
        /// "Near" the closest port however far, or the map coordinates when there is no port.
        /// </summary>
        public static string Near(Vector3 position)
        {
            Port port = NearestPort(position);
            return port != null ? "Near " + PortName(port) : string.Format("At {0:0}, {1:0}", position.x, position.z);
        }

        public static string Ownership(bool owned)
        {
            return owned ? "owned" : "not owned";
        }

        private static string LiveObjectName(int sceneIndex)
        {
            SaveableObject[] objects = SaveLoadManager.instance != null ? SaveLoadManager.instance.GetCurrentObjects() : new SaveableObject[0];
            return sceneIndex >= 0 && sceneIndex < objects.Length && objects[sceneIndex] != null ? ModOrigins.ObjectName(objects[sceneIndex].name) : null;
        }

        private static Port NearestPort(Vector3 position)
        {
            return Port.ports == null ? null : Port.ports.Where(port => port != null)
                .OrderBy(port => Apart(port.transform.position, position)).FirstOrDefault();
        }

        private static string PortName(Port port)
        {
            IslandMarket market = port.GetComponent<IslandMarket>();
            return market != null ? market.GetPortName() : port.name;
        }

        private static float Apart(Vector3 a, Vector3 b)
        {
            // On the ground: x and z only.
            return new Vector2(a.x - b.x, a.z - b.z).magnitude;
        }
    }
}
