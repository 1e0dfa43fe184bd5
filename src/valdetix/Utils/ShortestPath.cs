using System.Collections.Generic;

namespace valdetix.Utils
{
	/// <summary>
	/// Shortest hop paths in a graph whose nodes list their direct neighbours in distanceDict
	/// (neighbour name -> [neighbour name]).
	/// </summary>
	public static class ShortestPath
	{
		public class Node {
			public string name;
			/// <summary>
			/// Target name -> path to it: the nodes after this one, the target last.
			/// </summary>
			public Dictionary<string, List<string>> distanceDict = new Dictionary<string, List<string>>();
		}

		/// <summary>
		/// Fills every node's distanceDict with the shortest hop path to each node reachable from
		/// it (breadth-first over the direct neighbours each node listed before the call).
		/// </summary>
		public static void FindAllPaths(ref List<Node> graph)
		{
			Dictionary<string, List<string>> neighbours = new Dictionary<string, List<string>>();
			for (int i = 0; i < graph.Count; i++) {
				if (!neighbours.ContainsKey(graph[i].name)) {
					neighbours.Add(graph[i].name, graph[i].distanceDict == null ? new List<string>() : new List<string>(graph[i].distanceDict.Keys));
				}
			}

			for (int i = 0; i < graph.Count; i++) {
				Node source = graph[i];
				Dictionary<string, List<string>> paths = new Dictionary<string, List<string>>();
				Queue<string> queue = new Queue<string>();

				// Direct neighbours keep their one-hop entries; the search grows from them.
				foreach (string id in neighbours[source.name]) {
					paths[id] = new List<string>() { id };
					queue.Enqueue(id);
				}

				while (queue.Count > 0) {
					string current = queue.Dequeue();
					List<string> next;
					if (!neighbours.TryGetValue(current, out next)) {
						continue;
					}
					foreach (string id in next) {
						if (id == source.name || paths.ContainsKey(id)) {
							continue;
						}
						List<string> path = new List<string>(paths[current]);
						path.Add(id);
						paths.Add(id, path);
						queue.Enqueue(id);
					}
				}

				source.distanceDict = paths;
			}
		}

		public static Node FindNodeInGraph(string name, List<Node> graph)
		{
			for (int i = 0; i < graph.Count; i++) {
				if (graph[i].name == name) {
					return graph[i];
				}
			}
			return null;
		}
	}
}
