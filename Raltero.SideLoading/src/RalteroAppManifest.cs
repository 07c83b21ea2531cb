/*
 * Holds an app's id, version and game titles, built either directly or from an XML manifest node.
 * Titles are kept twice: in a case-insensitive dictionary keyed by name for the indexer, and in a
 * list that keeps insertion order for Games. AddGameTitle writes to both, so the two stay in step.
 */
namespace Raltero.SideLoading
{
    using System;
    using Api;
    using Raltero.Utils;
    using Raltero.Utils.Xml;
    using System.Collections.Generic;

    public class RalteroAppManifest : IRalteroManifest<IGameTitle>
	{
        private Dictionary<string, IGameTitle> games;
        private IList<IGameTitle> orderedGames;

        public RalteroAppManifest(string appId, Version version)
        {
            Validation.CheckString(appId, "appId");
            Validation.CheckNotNull(version, "version");

            this.AppId = appId;
            this.AppVersion = version;
        }

        public string AppId { get; private set; }

        public Version AppVersion { get; private set; }

        /// <summary>
        /// Gets/Sets the md5 checksum
        /// </summary>
        public string Md5 { get; protected internal set; }

        private Dictionary<string, IGameTitle> InternalGames
        {
            get
            {
                if (games == null)
                {
                    // Names differing only in case, such as GameA and gamea, count as the same
                    // key.
                    games = new Dictionary<string, IGameTitle>(StringComparer.InvariantCultureIgnoreCase);
                }
                return games;
            }
        }

        private IList<IGameTitle> InternalOrderedGames
        {
            get
            {
                if (orderedGames == null)
                {
                    orderedGames = new List<IGameTitle>();
                }
                return orderedGames;
            }
        }

        public IEnumerable<IGameTitle> Games
        {
            // A copy is returned, so callers cannot change the manifest's own list through it.
            get { return new List<IGameTitle>(InternalOrderedGames); }
        }

        public IGameTitle this[string gameId]
        {
            get
            {
                IGameTitle ralteroGameTitle;
                // An unknown id yields null; a null id makes the dictionary throw
                // ArgumentNullException.
                InternalGames.TryGetValue(gameId, out ralteroGameTitle);
                return ralteroGameTitle;
            }
        }

        public void AddGameTitle(RalteroGameTitle ralteroGameTitle)
        {
            Validation.CheckNotNull(ralteroGameTitle, "ralteroGameTitle");

            // A duplicate name throws here, before the list is touched, so the list gets no extra
            // entry.
            InternalGames.Add(ralteroGameTitle.Name, ralteroGameTitle);
            InternalOrderedGames.Add(ralteroGameTitle);
        }

        public static object FromXml(XmlNode manifestNode)
        {
            Validation.CheckNotNull(manifestNode, "manifestNode");

            string appId = manifestNode.GetAttributeAsString("appId");
            // When this yields null, the constructor's null check throws. The method returns
            // object, so callers must cast the result.
            Version version = manifestNode.GetAttributeAsVersion("appVersion", null);

            var result = new RalteroAppManifest(appId, version);

            foreach (XmlNode gameTitleNode in manifestNode.GetChildren("gameTitle"))
            {
                // A title that FromXml does not return as RalteroGameTitle becomes null here and
                // AddGameTitle rejects it.
                var ralteroGameTitle = RalteroGameTitle.FromXml(gameTitleNode) as RalteroGameTitle;
                result.AddGameTitle(ralteroGameTitle);
            }
            return result;
        }
    }
}
