/*
 * Picks the ear whose audiogram the service returns. Each value is an enum member, so it
 * serializes across the service.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace StudioDataApi
  {
  [Flags]
  [DataContract]
  public enum Earside
    {
    [EnumMember]
    Undefined = -1,
    [EnumMember]
    Left = 0,
    [EnumMember]
    Right = 1,
    [EnumMember]
    Both = 2
    }
  }
