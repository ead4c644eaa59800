/*
 * Plain data holders that pair a modification time with either a cable tray product or an article
 * string.
 */
using CalviRen.garsatroProductModel;
using System;

namespace CalviRen.dtos
{
    public class LastModificationDto
    {
        public DateTime LastModification { get; set; }
        public CableTrayProduct Product { get; set; }
    }

    public class ArticleModificationTimestamp
    {
        public string Article { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
