/*
 * Wraps a data-service Test entity for the database interface and marks the wrapper unsaved
 * whenever a setter writes through to the entity. Data is loaded lazily. The first read of a saved
 * instance queries only the TestData column by Id and caches the bytes. If those bytes carry a
 * compression header, they are GZip-decompressed and the instance remembers it was compressed, so
 * later writes are recompressed before reaching the entity. The indexer and the
 * IPropertyCollection members expose that compression flag as the single named property
 * "IsCompressed".
 */
using System.Data.Services.Client;

namespace ZALNERO.Database.AtlasDatabase
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using ZALNERO.Atlas.Adapter.DataService;
    using ZALNERO.Common.Compress;

    using SELDAVEX.Common.DatabaseInterface;

    /// <summary>
    /// Test entity wrapper.
    /// </summary>
    public class Test : EternalMarshalByRefObject, ITest, IPropertyCollection
    {
        /// <summary>
        /// Data entity.
        /// </summary>
        private readonly global::ZALNERO.Atlas.Adapter.DataService.Test test;

        /// <summary>
        /// Compressed flag.
        /// </summary>
        private bool isCompressed;

        /// <summary>
        /// Data cache.
        /// </summary>
        private byte[] uncompressedDataBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="Test" /> class.
        /// </summary>
        public Test()
        {
            // A new entity leaves IsSaved false, so reading Data returns the cached bytes (null
            // until set) without querying the service.
            this.test = new global::ZALNERO.Atlas.Adapter.DataService.Test();
            // Only instances built this way list "IsCompressed" in PropertyNames. Wrapped loaded
            // entities keep the empty default, so PropertyExists returns false for them even
            // though the indexer still accepts the name.
            this.PropertyNames = new[] { "IsCompressed" };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Test" /> class.
        /// </summary>
        /// <param name="test">
        /// Data entity.
        /// </param>
        public Test(global::ZALNERO.Atlas.Adapter.DataService.Test test)
        {
            // A wrapped entity counts as saved, which lets the Data getter fetch the bytes from
            // the service on first access.
            this.IsSaved = true;
            this.test = test;
        }

        /// <summary>
        /// Gets a value indicating whether is data is saved.
        /// </summary>
        public bool IsSaved { get; set; }

        /// <summary>
        /// GetTest.
        /// </summary>
        public global::ZALNERO.Atlas.Adapter.DataService.Test GetTest => this.test;

        /// <summary>
        /// Gets identifier.
        /// </summary>
        public int Id => this.test.Id;

        /// <summary>
        /// Test name.
        /// </summary>
        public string Name
        {
            get => this.test.TestName;

            set
            {
                this.test.TestName = value;
                this.IsSaved = false;
            }
        }

        /// <summary>
        /// Test settings.
        /// </summary>
        public string Settings
        {
            get => this.test.TestSettings;

            set
            {
                this.test.TestSettings = value;
                this.IsSaved = false;
            }
        }

        /// <summary>
        /// Test data.
        /// </summary>
        public byte[] Data
        {
            get
            {
                // The cache guard means the query runs at most once per instance; a Data set also
                // fills the cache and prevents a later reload.
                if (this.IsSaved && this.uncompressedDataBytes == null)
                {
                    // Projecting to an anonymous type fetches only TestData for this Id instead of
                    // the whole entity.
                    var data = AtlasDatabase.Adapter.Entities.Test.Where(t => t.Id == this.Id).Select(t => new { Data = t.TestData }).FirstOrDefault();
                    if (data != null)
                    {
                        // The raw stored bytes go into both the entity and the cache; if they turn
                        // out to be compressed, the cache is replaced with the decompressed form
                        // below.
                        this.uncompressedDataBytes = this.test.TestData = data.Data;
                        if (this.test.TestData != null && this.test.TestData.Length > 0)
                        {
                            using (var originalStream = new MemoryStream(this.test.TestData))
                            using (var readStream = new MemoryStream())
                            {
                                // The header check decides compression. Setting isCompressed here
                                // makes later Data writes compress again, keeping the stored
                                // format.
                                if (CompressorFactory.IsCompressed(originalStream))
                                {
                                    var compressor = CompressorFactory.GetCompressor(CompressionMethod.GZip);
                                    CompressorFactory.DecompressWithHeader(originalStream, readStream, compressor);
                                    this.uncompressedDataBytes = readStream.ToArray();
                                    this.isCompressed = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A missing row is cached as an empty array, so later reads neither query
                        // again nor return null.
                        this.uncompressedDataBytes = new byte[0];
                    }
                }

                return this.uncompressedDataBytes;
            }

            set
            {
                this.IsSaved = false;

                // Compression applies only when the flag is already set, by a compressed load or
                // through the indexer, and the value is non-empty; null or empty values are stored
                // unchanged.
                if (this.isCompressed && value != null && value.Length > 0)
                {
                    using (var readStream = new MemoryStream(value))
                    using (var compressStream = new MemoryStream())
                    {
                        var compressor = CompressorFactory.GetCompressor(CompressionMethod.GZip);
                        CompressorFactory.CompressWithHeader(readStream, compressStream, compressor);
                        // The entity receives the compressed form for storage, while the cache
                        // keeps the caller's uncompressed array for reads.
                        this.test.TestData = compressStream.ToArray();
                        this.uncompressedDataBytes = value;
                    }
                }
                else
                {
                    // Without compression, the entity and the cache share the same array
                    // reference.
                    this.uncompressedDataBytes = this.test.TestData = value;
                }
            }
        }

        /// <summary>
        /// Test public readable data.
        /// </summary>
        public string PublicData
        {
            get => this.test.TestDataPublic;

            set
            {
                this.test.TestDataPublic = value;
                this.IsSaved = false;
            }
        }

        /// <summary>
        /// Test image.
        /// </summary>
        [Obsolete]
        public string Image
        {
            get => this.test.Image;

            set
            {
                this.test.Image = value;
                this.IsSaved = false;
            }
        }

        /// <summary>
        /// Test status identifier.
        /// </summary>
        public int StatusId
        {
            // A null status in the entity reads as 0.
            get => this.test.TestStatusId.GetValueOrDefault();

            set
            {
                this.test.TestStatusId = value;
                this.IsSaved = false;
            }
        }

        /// <summary>
        /// Test pathology.
        /// </summary>
        public string PathologyInfo
        {
            get => this.test.PathologyInfo;

            set
            {
                this.test.PathologyInfo = value;
                this.IsSaved = false;
            }
        }

        /// <summary>
        /// Ear side id.
        /// </summary>
        public int EarSideId
        {
            // A null ear side in the entity reads as 0.
            get => this.test.EarSideId.GetValueOrDefault();

            set
            {
                this.test.EarSideId = value;
                this.IsSaved = false;
            }
        }

        /// <summary>
        /// Gets session.
        /// </summary>
        public ISession Session => new Session(this.test.Session);

        /// <summary>
        /// Property values accessor.
        /// </summary>
        /// <param name="propertyName">
        /// Property name.
        /// </param>
        public object this[string propertyName]
        {
            get
            {
                if (propertyName == "IsCompressed")
                {
                    // Reflects the flag detected on load or set through the indexer; before Data
                    // is first read on a loaded entity it is still false.
                    return this.isCompressed;
                }

                throw new NotImplementedException();
            }

            set
            {
                if (propertyName == "IsCompressed")
                {
                    // The cast throws for null or non-bool values. Changing the flag does not
                    // rewrite data already stored; it only affects the next Data set.
                    this.isCompressed = (bool)value;
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Gets property names.
        /// </summary>
        public IEnumerable<string> PropertyNames { get; private set; } = new string[0];

        /// <summary>
        /// The property exists.
        /// </summary>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool PropertyExists(string propertyName)
        {
            // Uses an exact, case-sensitive comparison against the names set in the constructor.
            return this.PropertyNames.Contains(propertyName);
        }

        /// <summary>
        /// The get property type.
        /// </summary>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        /// <returns>
        /// The <see cref="Type"/>.
        /// </returns>
        public Type GetPropertyType(string propertyName)
        {
            // Mirrors the indexer: only "IsCompressed" is known, and any other name throws.
            if (propertyName == "IsCompressed")
            {
                return typeof(bool);
            }

            throw new NotImplementedException();
        }
    }
}
