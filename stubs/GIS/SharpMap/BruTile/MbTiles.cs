// Stand-in for BruTile 0.x MbTilesTileSource: reads tiles from an .mbtiles SQLite file.
using System.Data.SQLite;
using System.Globalization;

namespace BruTile
{
    public enum MbTilesType { None }

    public class MbTilesTileSource : ITileSource
    {
        public MbTilesTileSource(string file, ITileSchema schema = null, MbTilesType type = MbTilesType.None)
        {
            // Without a schema, this stub always uses a PNG Web Mercator grid, while BruTile reads
            // the format and extent from the file's metadata table.
            Schema = schema ?? new Predefined.GlobalMercator("png");
            Title = System.IO.Path.GetFileNameWithoutExtension(file);
            Provider = new MbTilesProvider(file);
        }

        public ITileProvider Provider { get; }
        public ITileSchema Schema { get; }
        public string Title { get; }
    }

    internal class MbTilesProvider : ITileProvider
    {
        private readonly SQLiteConnection _connection;

        public MbTilesProvider(string file)
        {
            _connection = new SQLiteConnection("Data Source=" + file + ";Read Only=True");
            _connection.Open();
        }

        public string authToken { get; set; }

        public byte[] GetTile(TileInfo tileInfo)
        {
            lock (_connection)
                using (var cmd = new SQLiteCommand("SELECT tile_data FROM tiles WHERE zoom_level=@z AND tile_column=@x AND tile_row=@y", _connection))
                {
                    cmd.Parameters.AddWithValue("@z", int.Parse(tileInfo.Index.Level, CultureInfo.InvariantCulture));
                    cmd.Parameters.AddWithValue("@x", tileInfo.Index.Col);
                    cmd.Parameters.AddWithValue("@y", tileInfo.Index.Row);
                    return cmd.ExecuteScalar() as byte[];
                }
        }
    }
}
