// Declaration-only stand-in for native C++ types of the device layer, not rebuilt: the decompiled
// C++/CLI parts point at these types; they carry the names, nested types and members the managed code
// uses, and no behaviour.

// C++ standard library (short names are the decompiler's names for template instances)
namespace std
{
    public unsafe struct _Container_base0 { }
    public unsafe struct _Fake_allocator { }
    public unsafe struct _Fake_proxy_ptr_impl { }
    public unsafe struct _Iterator_base12 { }
    public unsafe struct _One_then_variadic_args_t { }
    public unsafe struct _Value_init_tag { }
    public unsafe struct au { }
    public unsafe struct av { }
    public unsafe struct aw { }
    public unsafe struct ax { }
    public unsafe struct ay { }
    public unsafe struct az { }
    public unsafe struct ba { }
    public unsafe struct bm { }
    public unsafe struct cl { }
    public unsafe struct cm { }
    public unsafe struct cn { }
    public unsafe struct co { }
    public unsafe struct cq { }
    public unsafe struct cr { }
    public unsafe struct ct { }
    public unsafe partial struct dd { }
    public unsafe struct dl { }
    public unsafe struct dn { }
    public unsafe struct dp { }
    public unsafe struct eh { }
    public unsafe struct ek { }
    public unsafe struct exception_ptr { }
    public unsafe struct gu { }
    public unsafe struct gv { }
    public unsafe struct gw { }
    public unsafe struct gx { }
    public unsafe struct i { }
    public unsafe struct j { }
    public unsafe struct k { }
    public unsafe struct lg { }
    public unsafe struct m { }
}
