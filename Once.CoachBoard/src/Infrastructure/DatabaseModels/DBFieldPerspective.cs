/*
 * A titled image record for a field view, with its dates; each instance gets a fresh GUID Id on
 * construction.
 */
using System;

namespace Once.CoachBoard.Infrastructure.DatabaseModels
{
    public class DBFieldPerspective
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public byte[] Image { get; set; }

        public DateTime CreationDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        public DBFieldPerspective()
        {
            Id = Guid.NewGuid().ToString();
        }
    }
}
