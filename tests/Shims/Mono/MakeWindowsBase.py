#!/usr/bin/env python3
"""Makes the tests' WindowsBase.dll (argument: the output folder) under Mono.

Mono's WindowsBase (WPF's base assembly, in the GAC) lacks members that the suite calls
(WeakEventManager<,>, Dispatcher.Invoke(Action) and Invoke<T>(Func<T>)) and leaves others
unwritten (Dispatcher.BeginInvoke and Invoke with a delegate throw, DependencyObject.Equals and
GetHashCode throw, DependencyProperty.IsValidType refuses null), and its DispatcherTimer raises a tick already queued after Stop, which WPF's
drops. This copies it through monodis and ilasm with those bodies written and the
members of WindowsBase.cs added; Mono loads a WindowsBase beside the tests before the GAC's.
"""
import os
import re
import subprocess
import sys
import tempfile

MONO = '/usr/lib/mono/4.5/WindowsBase.dll'
HERE = os.path.dirname(os.path.abspath(__file__))
DISPATCHER = 'class System.Windows.Threading.Dispatcher'
MEMBERS = 'System.Windows.Threading.DispatcherMembers'
INVOKE = 'object ' + MEMBERS + '::Invoke(' + DISPATCHER + ', class [mscorlib]System.Delegate, '


def arg(index):
    return 'ldarg.%d' % index if index < 4 else 'ldarg.s %d' % index


def class_block(il, name):
    start = il.index('beforefieldinit ' + name.split('.')[-1] + '\n')
    return start, il.index('} // end of class ' + name + '\n', start)


def replace_body(il, cls, signature, code):
    """Replaces the body of the method of class cls whose header holds signature."""
    start, end = class_block(il, cls)
    at = il.index(signature, start, end)
    begin = il.index('{', at) + 1
    finish = il.index('} // end of method', begin)
    return il[:begin] + '\n\t.maxstack 8\n\t' + '\n\t'.join(code) + '\n    ' + il[finish:]


def add_methods(il, cls, methods):
    _, end = class_block(il, cls)
    return il[:end] + methods + il[end:]


def main(output):
    il = subprocess.check_output(['monodis', MONO], universal_newlines=True)
    cls = 'System.Windows.DependencyObject'
    il = replace_body(il, cls, 'default bool Equals (object obj)', ['ldarg.0', 'ldarg.1', 'ceq', 'ret'])
    il = replace_body(il, cls, 'default int32 GetHashCode ()',
                      ['ldarg.0', 'call int32 class [mscorlib]System.Runtime.CompilerServices.RuntimeHelpers::GetHashCode(object)', 'ret'])

    # As WPF's, a property of a reference type takes null (a cleared cursor); Mono's IsValidType refused it.
    il = replace_body(il, 'System.Windows.DependencyProperty', "default bool IsValidType (object 'value')",
                      ['ldarg.1', 'brtrue NOTNULL', 'ldarg.0', 'call instance class [mscorlib]System.Type class System.Windows.DependencyProperty::get_PropertyType()',
                       'callvirt instance bool class [mscorlib]System.Type::get_IsValueType()', 'ldc.i4.0', 'ceq', 'ret',
                       'NOTNULL: ldarg.0', 'call instance class [mscorlib]System.Type class System.Windows.DependencyProperty::get_PropertyType()',
                       'ldarg.1', 'callvirt instance bool class [mscorlib]System.Type::IsInstanceOfType(object)', 'ret'])

    cls = 'System.Windows.Threading.Dispatcher'
    begin = 'call class System.Windows.Threading.DispatcherOperation ' + MEMBERS + '::BeginInvoke(' + DISPATCHER + \
            ', valuetype System.Windows.Threading.DispatcherPriority, class [mscorlib]System.Delegate, object[])'
    il = replace_body(il, cls, "BeginInvoke (class [mscorlib]System.Delegate 'method', object[] args)",
                      ['ldarg.0', 'ldc.i4.s 9', 'ldarg.1', 'ldarg.2', begin, 'ret'])
    il = replace_body(il, cls, "BeginInvoke (class [mscorlib]System.Delegate 'method', valuetype System.Windows.Threading.DispatcherPriority priority, object[] args)",
                      ['ldarg.0', 'ldarg.2', 'ldarg.1', 'ldarg.3', begin, 'ret'])
    # Each Invoke: the dispatcher, the delegate's argument, and the argument with the other arguments.
    start, end = class_block(il, cls)
    for header in re.findall(r'instance default object Invoke \((.*)\)  cil managed', il[start:end]):
        params = [p.strip() for p in header.split(',')]
        code = ['ldarg.0', arg(1 + next(i for i, p in enumerate(params) if 'Delegate' in p))]
        single = [i for i, p in enumerate(params) if p == 'object arg']
        rest = [i for i, p in enumerate(params) if p.startswith('object[]')]
        if single:
            code.append(arg(1 + single[0]))
        code.append(arg(1 + rest[0]) if rest else 'ldnull')
        code.append('call ' + INVOKE + ('object, ' if single else '') + 'object[])')
        il = replace_body(il, cls, 'instance default object Invoke (' + header + ')', code + ['ret'])
    priority = ', valuetype System.Windows.Threading.DispatcherPriority priority'
    methods = ''
    for extra in ('', priority):
        methods += ('.method public hidebysig instance default void Invoke (class [mscorlib]System.Action callback%s) cil managed\n'
                    '{ .maxstack 8\n ldarg.1\n callvirt instance void class [mscorlib]System.Action::Invoke()\n ret\n}\n' % extra)
        methods += ('.method public hidebysig instance default !!TResult Invoke<TResult> (class [mscorlib]System.Func`1<!!TResult> callback%s) cil managed\n'
                    '{ .maxstack 8\n ldarg.1\n callvirt instance !0 class [mscorlib]System.Func`1<!!TResult>::Invoke()\n ret\n}\n' % extra)
    il = add_methods(il, cls, methods)

    # A queued tick of a stopped timer (its Threading.Timer gone) is dropped.
    start, end = class_block(il, 'System.Windows.Threading.DispatcherTimer')
    first = il.index('IL_0000:', il.index("'<timer_tick>m__0' ()", start, end))
    il = il[:first] + ('ldarg.0\n\tldfld class [mscorlib]System.Threading.Timer System.Windows.Threading.DispatcherTimer::timer'
                       '\n\tbrtrue IL_0000\n\tret\n\t') + il[first:]

    with tempfile.TemporaryDirectory() as folder:
        additions = os.path.join(folder, 'Additions.dll')
        subprocess.check_call(['mcs', '-nologo', '-target:library', '-r:' + MONO, '-out:' + additions, os.path.join(HERE, 'WindowsBase.cs')])
        added = subprocess.check_output(['monodis', additions], universal_newlines=True)
        il += added[added.index('.namespace'):].replace('[WindowsBase]', '')
        source = os.path.join(folder, 'WindowsBase.il')
        with open(source, 'w') as f:
            f.write(il)
        subprocess.check_call(['ilasm', '/dll', '/quiet', '/output:' + os.path.join(output, 'WindowsBase.dll'), source])


if __name__ == '__main__':
    main(sys.argv[1])
