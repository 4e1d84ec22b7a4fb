/*
 * Holds a file name and its raw bytes, linked to a parent by ParentId, with an Id assigned by
 * SQLite.
 */
using SQLite;

namespace ralmemex.Models
{
    public class PhotoImageModel
    {        
            [SQLite.PrimaryKey,SQLite.AutoIncrement]
            public int Id { get; set; }
            public int ParentId { get; set; }
            public string? FileName { get; set; }
            public byte[]? Content { get; set; }
    }
}
