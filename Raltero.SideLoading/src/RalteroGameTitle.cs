namespace Raltero.SideLoading
{
    using System.Collections.Generic;
    using Raltero.Api;
    using Raltero.Utils;
    using Raltero.Utils.Xml;

    /// <summary>
    /// A game of the manifest and the assets it needs, from a gameTitle node.
    /// </summary>
    public class RalteroGameTitle : IGameTitle
    {
        public RalteroGameTitle(string name, IList<RalteroAsset> assets)
        {
            this.Name = Validation.CheckString(name, "name");
            this.Assets = Validation.CheckNotNull(assets, "assets");
        }

        public string Name { get; private set; }

        public IList<RalteroAsset> Assets { get; private set; }

        public static object FromXml(XmlNode gameTitleNode)
        {
            Validation.CheckNotNull(gameTitleNode, "gameTitleNode");
            var assets = new List<RalteroAsset>();
            foreach (XmlNode assetNode in gameTitleNode.GetChildren("asset"))
            {
                assets.Add((RalteroAsset)RalteroAsset.FromXml(assetNode));
            }
            return new RalteroGameTitle(gameTitleNode.GetAttributeAsString("name"), assets);
        }
    }

    /// <summary>
    /// A game the player can open, and whether its content is there yet.
    /// </summary>
    public class RalteroGame : IGameDescriptor
    {
        public RalteroGame(string gameId)
        {
            this.GameId = Validation.CheckString(gameId, "gameId");
        }

        public string GameId { get; private set; }

        public GameState State { get; set; }
    }
}
