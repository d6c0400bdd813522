using System.Text.RegularExpressions;

namespace Legal.Compiler
{
    public static class X
    {
        /// <summary>
        /// The outer cache list and every content array must have exactly this many entries, since
        /// slot numbers index them directly.
        /// </summary>
        private const int LANGUAGE_NUMBER = 10;

        /// <summary>
        /// On the first call for a cache, adds ten empty lists. A slot is filled only while it is
        /// empty, so each slot is split once and later calls just return its index. A slot whose
        /// content string is empty stays empty, so it is split again on each call and every lookup
        /// in it is false. A LANGUAGE_NAME value outside 0 to 9 makes the indexing throw.
        /// </summary>
        private static int __init(string[] ctx, List<List<string>> key, LANGUAGE_NAME language = LANGUAGE_NAME.CSHARP)
        {
            if (key.Count == 0)
            {
                for (int ii = 0; ii < LANGUAGE_NUMBER; ii++)
                {
                    key.Add(new());
                }
            }

            // The enum value is used directly as the slot number, so the order of LANGUAGE_NAME
            // members must match the order of the content strings.
            int index = (int)language;
            if (key[index].Count == 0)
            {
                // Slot 0 is the union: every non-empty string is split on commas and trimmed, and
                // each word is added once, in first-seen order. Each language's words also fill
                // its own slot, once each.
                if (index == 0)
                {
                    for (int ii = 0; ii < ctx.Length; ii++)
                    {
                        if (ctx[ii].Length >= 1)
                        {
                            string[] keytmp = ctx[ii].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string s in keytmp)
                            {
                                string k = s.Trim();
                                if (k.Length >= 1)
                                {
                                    if (!key[0].Contains(k))
                                    {
                                        key[0].Add(k);
                                    }

                                    if (ii > 0)
                                    {
                                        if (!key[ii].Contains(k))
                                        {
                                            key[ii].Add(k);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else /// 提取各自的 keywords
                {
                    // Empty pieces from trailing or doubled commas are dropped by
                    // RemoveEmptyEntries, and duplicates within a language are skipped, so "a,,b,"
                    // yields a and b.
                    string[] keytmp = ctx[index].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string s in keytmp)
                    {
                        string k = s.Trim();
                        if (k.Length >= 1 && !key[index].Contains(k))
                        {
                            key[index].Add(k);
                        }
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Matching is exact and case-sensitive against the split words, so "class" is a C# keyword
        /// but "Class" is not.
        /// </summary>
        public static bool IsKeyword(string vname, LANGUAGE_NAME language = LANGUAGE_NAME.CSHARP)
        {
            int index = __init(keywords_content, keywords, language);
            return keywords[index].Contains(vname);
        }

        /// <summary>
        /// Also true for any data type of the same slot. For example, "int" in C# passes through
        /// the datatypes list even though reversed_content's C# string does not contain it.
        /// </summary>
        public static bool IsReversed(string vname, LANGUAGE_NAME language = LANGUAGE_NAME.CSHARP)
        {
            int index = __init(reversed_content, reversed, language);
            return reversed[index].Contains(vname) || IsDatatype(vname, language);
        }

        /// <summary>
        /// Looks up flow-control words such as if, for and try; the C# slot also counts using,
        /// checked, lock and fixed here.
        /// </summary>
        public static bool IsControl(string vname, LANGUAGE_NAME language = LANGUAGE_NAME.CSHARP)
        {
            int index = __init(controls_content, controls, language);
            return controls[index].Contains(vname);
        }

        /// <summary>
        /// Looks up words from programs_content, such as namespace, class, record and struct for
        /// C#.
        /// </summary>
        public static bool IsProgram(string vname, LANGUAGE_NAME language = LANGUAGE_NAME.CSHARP)
        {
            int index = __init(programs_content, programs, language);
            return programs[index].Contains(vname);
        }

        /// <summary>
        /// The C# slot lists both keyword and framework type names, such as int and Int32, plus
        /// var, dynamic, true, false and null.
        /// </summary>
        public static bool IsDatatype(string vname, LANGUAGE_NAME language = LANGUAGE_NAME.CSHARP)
        {
            int index = __init(datatypes_content, datatypes, language);
            return datatypes[index].Contains(vname);
        }

        public static bool IsPragma(string vname, LANGUAGE_NAME language = LANGUAGE_NAME.CSHARP)
        {
            int index = __init(pragmas_content, pragmas, language);
            return pragmas[index].Contains(vname);
        }

        /// <summary>
        /// Operators are stored as whole strings, so callers must pass a complete token such as
        /// "&lt;&lt;=" or "??".
        /// </summary>
        public static bool IsOperator(string vname, LANGUAGE_NAME language = LANGUAGE_NAME.CSHARP)
        {
            int index = __init(operators_content, operators, language);
            return operators[index].Contains(vname);
        }

        /// <summary>
        /// Asking for slot 0 returns the union of all languages' modifiers, since __init builds
        /// slot 0 from every string.
        /// </summary>
        public static bool IsModifier(string vname, LANGUAGE_NAME language = LANGUAGE_NAME.CSHARP)
        {
            int index = __init(modifiers_content, modifiers, language);
            return modifiers[index].Contains(vname);
        }

        /// <summary>
        /// True only for the four one-character strings "&lt;", "&gt;", "." and ":"; longer tokens
        /// such as "::" return false.
        /// </summary>
        public static bool IsAlphaSeperator(string vname)
        {
            return vname == "<" || vname == ">"|| vname=="." || vname == ":";
        }

        /// <summary>
        /// Only the first character is tested, so "a-b" passes, and an empty string throws on the
        /// index. A first character above 127 passes through IsChinese.
        /// </summary>
        public static bool IsValidVarname(string vname, LANGUAGE_NAME language = LANGUAGE_NAME.CSHARP)
        {
            if (vname[0] == '_') return true;
            if (vname[0] >= 'a' && vname[0] <= 'z') return true;
            if (vname[0] >= 'A' && vname[0] <= 'Z') return true;

            if (IsChinese(vname.Substring(0, 1))) return true;

            return false;
        }

        public static string PureChinese(string str)
        {
            // Keeps only characters in the range U+4E00 to U+9FA5 and the '@' sign, so "a中@b1"
            // becomes "中@". A new Regex is built on every call.
            var value = new Regex("[^\\u4e00-\\u9fa5@]", RegexOptions.IgnoreCase);
            return value.Replace(str, "");
        }

        public static bool IsChinese(string str)
        {
            // Tests only the first character and accepts any code above 127, so "é" also counts;
            // an empty string throws.
            return str[0] > 127;
        }

        /// <summary>
        /// One comma-separated string per slot; index 0 is empty because __init builds that slot
        /// from all the others. Trailing commas are harmless.
        /// </summary>
        private static string[] keywords_content = {
        "", // 0
        "abstract,as,await,base,bool,break,byte,case,catch,char,checked,class,const,continue,decimal,default,delegate,do,double,"+
        "else,enum,event,explicit,extern,false,finally,fixed,float,for,foreach,goto,if,implicit,in,int,interface,internal,is,lock,long,"+
        "namespace,new,null,object,operator,out,override,params,partial,record,private,protected,public,readonly,ref,return,sbyte,sealed,"+
        "short,sizeof,stackalloc,static,string,struct,switch,this,throw,true,try,typeof,uint,ulong,unchecked,unsafe,ushort,"+
        "using,virtual,void,volatile,while,", // 1
        "auto,break,case,char,const,continue,default,do,double,else,enum,extern,float,for,goto,if,int," +
        "long,register,return,short,signed,sizeof,static,struct,switch,typedef,unsigned,union,void,volatile,while,inline,"+
        "", // 2 c
        "else,new,this,auto,enum,operator,throw,bool,explicit,private,true,break,export,protected,try,case,extern,public," +
        "typedef,catch,false,register,typeid,char,float,reinterpret_cast,typename,class,for,return,union,const,friend," +
        "short,unsigned,const_cast,goto,signed,using,continue,if,sizeof,virtual,default,inline,static,void,delete," +
        "int,static_cast,volatile,do,long,struct,wchar_t,double,mutable,switch,while,dynamic_cast,namespace,template,thread_local,", // 3 c++
        "abstract,assert,boolean,break,byte,case,catch,char,class,const,continue," +
        "default,do,double,else,extends,false,final,finally,float,for,goto,if,implements,import,instanceof," +
        "int,interface,long,native,new,null,package,private,protected,public,return,short,static,strictfp,super,switch,synchronized,this,throw,throws," +
        "transient,true,try,void,volatile,while,",  // 4, java,
        "case,catch,char,class,const,continue,debugger,default,delete,do,double,else,enum,eval,export,extends," +
        "false,final,finally,float,for,function,goto,if,implements,in,instanceof,int,interface,let,long,native,new,null," +
        "package,private,protected,public,return,short,static,super,switch,synchronized,this,throw,throws,transient,true,try," +
        "typeof,var,void,volatile,while,with,yield,",   // 5, javascript
        "break,as,catch,switch,case,if,throw,else,var,number,string,get,module,type,instanceof," +
        "typeof,public,private,enum,export,finally,for,while,void,null,super,this,new,in,return,true," +
        "false,any,extends,static,let,package,implements,interface,function,do,try,yield,const,continue,",   // 6, typescript
        "break,default,func,interface,select,case,defer,go,map,struct,chan,else,goto,package,switch,const,fallthrough,if,range,type,continue,for,import," +
        "return,var,",  // 7, Go
        "and,as,assert,break,class,continue,def,del,elif,else,except,finally,for,from,global,if,import,in,is,lambda,nonlocal,not,or,pass,raise,return,try,while,with,yield,False,None,True,", // 8 python
        "as,abstract,break,Bool,case,catch,class,const,continue,Rune,do,else,enum,extend,for,func,false,finally,foreign,Float16,Float32,Float64,if,in," +
        "is,init,import,interface,Int8,Int16,Int32,Int64,IntNative,let,mut,main,macro,match,Nothing,open,operator,override,prop,public,package,private,protected,quote,redef,return,spawn,super,static,struct,synchronized,try,this,true,type,throw," +
        "This,unsafe,Unit,UInt8,UInt16,UInt32,UInt64,UIntNative,var,VArray,where,while,"}; /// cangjie

        /// <summary>
        /// Cache for keywords_content, filled lazily by __init; the other caches below follow the
        /// same pattern.
        /// </summary>
        private static List<List<string>> keywords = new();

        /// <summary>
        /// Words treated as reserved beyond the keyword lists, including common library type and
        /// member names. The Python string contains ",", ",", which RemoveEmptyEntries drops.
        /// </summary>
        private static string[] reversed_content = {
            "", /// 顶层
            "T,_,add,alias,and,dynamic,equals,global,init,join,nameof,nint,not,or,remove,required,scoped,unint,unmanaged,when,with,"+
            "async,descending,from,get,group,into,let,orderby,select,set,value,var,where,yield,"+
            "Action,Array,ArrayList,BitArray,BlockingCollection,Bitmap,Click,Collections,ConcurrentBag,ConcurrentDictionary,ConcurrentStack,ConcurrentQueue,"+
            "Console,DateTime,Dictionary,Dispose,Directory,Environment,Equals,EventArgs,Exception,Expression,"+
            "Extensions,Form,Func,GetHashCode,GetType,Generic,Graphics,IComparable,Index,IEnumerator,Image,IList,List,Predicate,"+
            "Program,Queue,Range,ReadOnlySpan,Regex,Sender,SortedList,Span,Stack,System,Task,ToString,Tuple,ValueTask,ValueTuple,",
            "NULL,errno,stderr,EXIT_SUCCESS,EXIT_FAILURE,restrict,_Bool,_Complex,_Imaginary,_Alignas,_Alignof,_Atomic,_Generic,_Noreturn,_Static_assert,_Thread_local,", /// c
            "endl,NULL,cin,cout,cerr,clog,clock_t,time_t,size_t,tm,std,T,asm,__LINE__,__FILE__,__DATE__,__TIME__,__STDC__,", /// cpp
            "Array,Date,eval,function,hasOwnProperty,Infinity,isFinite,isNaN,isPrototypeOf,length,Math,NaN,name,Number,Object,"+
            "prototype,String,toString,undefined,valueOf,true,false,null,byValue,cast,future,generic,inner,operator,outer,rest,var,goto,const", /// java

            "Array,Date,eval,function,hasOwnProperty,Infinity,isFinite,isNaN,isPrototypeOf,length,Math,NaN,name,Number,Object,prototype,String,toString,undefined,"+
            "valueOf,", /// javascript

            "Array,Date,eval,function,hasOwnProperty,Infinity,isFinite,isNaN,isPrototypeOf,length,Math,NaN,name,Number,Object,prototype,String,toString,undefined,"+
            "valueOf,", /// typescript

            "append,bool,byte,cap,close,complex,complex64,complex128,uint16,copy,false,float32,float64,imag,int,int8,int16,uint32,int32,int64,iota,len,make,"+
            "new,nil,panic,uint64,print,println,real,recover,string,true,uint,uint8,uintptr,iota,", /// go

            "abs,ceil,cmp,exp,fabs,floor,log,log10,max,min,modf,pow,round,sqrt,"+
            "choice,randrange,random,seed,shuffle,uniform,"+
            "acos,asin,atan,atan2,cos,hypot,sin,tan,degrees,radians,pi,e,"+
            "print,capitalize,center,count,decode,encode,endswith,expandtabs,find,index,isalnum,isalpha,isdigit,islower,"+
            "isnumeric,isspace,istitle,isupper,join,len,ljust,lower,lstrip,maketrans,max,min,replace,rfind,rindex,rjust,"+
            "rstrip,split,splitlines,startswith,strip,swapcase,title,translate,upper,zfill,isdecimal," +
            "tuple,set,True,False,Number,String,,bool,List,Tuple,Set,Dictionary,",

            "Bool,Rune,Float16,Float32,Float64,Int8,Int16,Int32,Int64,IntNative,main,macro,Nothing,prop,quote,synchronized,this,true,type,This,Unit,UInt8,UInt16,UInt32,"+
            "UInt64,UIntNative,var,VArray,"
        }; /// cangjie

        private static List<List<string>> reversed = new();

        /// <summary>
        /// 注意，这里不含 else—if，否则逻辑出错
        /// </summary>
        private static string[] controls_content = {
            "", /// 顶层
            "using,if,else,switch,case,default,for,foreach,do,while,try,catch,finally,checked,unchecked,lock,fixed,",
            "if,else,switch,case,default,do,for,while,", /// c
            "do,default,if,for,case,catch,try,else,switch,while,", /// c++, 不含 else-if
            "if,else,switch,case,default,for,do,while,try,catch,finally,", /// java
            "if,else,switch,case,default,for,do,while,try,catch,finally,", /// javascript
            "if,else,switch,case,default,for,do,while,try,catch,finally,", /// typescript
            "if,else,switch,select,case,default,for,",
            "if,elif,else,match,case,for,do,while,try,except,finally,",
            "if,else,switch,case,default,for,do,while,try,catch,finally,"
        };  /// cangjie

        /// <summary>
        /// Cache for controls_content, where the Python slot uses elif, except and match and the Go
        /// slot uses select.
        /// </summary>
        private static List<List<string>> controls = new();

        /// <summary>
        /// 顶层目录，无 class name
        /// </summary>
        private static string[] programs_content = {
            "", /// 顶层
            "namespace,class,record,interface,struct,enum,",
            "struct,enum,union,", /// c
            "namespace,class,interface,struct,enum,union,", /// c++
            "namespace,class,interface,struct,enum,", /// java
            "class,enum,", /// javascript, 不含 Classname.prototype= 和 Classname.prototype. 这种形式，可以自动生成
            "namespace,class,interface,struct,enum,export,import,module,", /// typescript
            "interface,struct,",
            "class,interface,struct,enum,",
            "class,interface,struct,enum,"
        };  /// cangjie

        /// <summary>
        /// Cache for programs_content; the Go slot, for instance, holds only interface and struct.
        /// </summary>
        private static List<List<string>> programs = new();

        /// <summary>
        /// Some words appear twice within a slot, such as double in C, and __init keeps only one
        /// copy.
        /// </summary>
        private static string[] datatypes_content = {
            "", /// 顶层
            "double,Double,float,Single,decimal,Decimal,sbyte,SByte,byte,Byte,short," +
            "Int16,ushort,UInt16,int,Int32,uint,UInt32,long,Int64,ulong,UInt64,nint," +
            "IntPtr,nuint,UIntPtr," +
            "bool,Boolean,string,String,char,Char,object,Object,var,void,dynamic,false,true,null,", /// Csharp
            "char,unsigned,signed,int,short,long,float,double,double,byte,bool,void,NULL,",  /// c
            "char,unsigned,signed,int,short,long,float,double,double,byte,bool,void,NULL,wchar_t,bool,string,void,false,true,null,typename,", /// cpp
            "double,float,byte,short,int,long,ulong,bool,char,void,false,true,null,",  /// java
            "double,float,byte,short,int,long,ulong,bool,char,void,false,true,null,undefined,void,", /// javascript
            "double,float,byte,short,int,long,ulong,bool,char,void,false,true,null,undefined,never,void,any,", /// typescript
            "bool,byte,complex,complex64,complex128," +
            "uint16,false,float32,float64," + "int,int8,int16,uint32,int32,int64,uint64,var,imag,real,string,true,uint,uint8,uintptr,", /// Golang
            "int,bool,float,complex,false,true,", /// python
            "Bool,Float16,Float32,Float64,Int8,Int16,Int32,Int64,IntNative,Nothing,Unit,UInt8,UInt16,UInt32,UInt64,UIntNative,VArray,"  /// Cangjie
        }; /// Cangjie

        private static List<List<string>> datatypes = new();

        /// <summary>
        /// Only slots 1 to 3 have content; the other slots are empty strings and always answer
        /// false.
        /// </summary>
        private static string[] pragmas_content = {
            "", /// 顶层
            "#define,#undef,#if,#elif,#else,#endif,#warning,#error,#region,#endregion,#line,#pragma,#nullable,", /// Csharp
            "#define,#include,#undef,#ifdef,#ifndef,#if,#else,#elif,#endif,#error,#pragma",  /// c
            "#include,#define,#if,#else,#line,#undef,",  /// cpp
            "", /// java
            "", /// javascript
            "", /// typescript
            "", /// Golang
            "", /// python
            "" /// Cangjie
        }; /// Cangjie

        private static List<List<string>> pragmas = new();

        // Operator 不含括号
        private static string[] operators_content = {
            "", /// 顶层
            "++,--,+,-,!,~,^,*,/,%,<<,>>,<,>,<=,>=,==,!=,&,^,|,&&,||,=,*=,/=,%=,+=,-=,<<=,>>=,&=,^=,|=,:,"+
            "::,?,->,??,=>,:=:,..,", /// c#
            "++,--,+,-,!,~,^,*,/,%,<<,>>,<,>,<=,>=,<<=,>>=,==,!=,&,^,|,&&,||,=,*=,/=,%=,+=,-=,&=,^=,|=,?,:,->,**,...,",  /// c
            "++,--,+,-,!,~,^,*,/,%,<<,>>,<,>,<=,>=,==,!=,&,^,|,&&,||,=,*=,/=,%=,+=,-=,<<=,>>=,&=,^=,|=,:,::,?,->,??,=>,:=:,..,", /// cpp
            "++,--,+,-,!,~,^,*,/,%,<<,>>,<,>,<=,>=,==,!=,&,^,|,&&,||,=,*=,/=,%=,+=,-=,<<=,>>=,&=,^=,|=,:,::,?,->,??,=>,:=:,..,", /// java
            "++,--,+,-,!,~,^,*,/,%,<<,>>,<,>,<=,>=,==,!=,&,^,|,&&,||,=,*=,/=,%=,+=,-=,<<=,>>=,&=,^=,|=,:,::,?,->,??,=>,:=:,..," , /// javascript
            "++,--,+,-,!,~,^,*,/,%,<<,>>,>>>,<,>,<=,>=,==,===,!=,!==,&,^,|,&&,||,=,*=,/=,%=,+=,-=,<<=,>>=,&=,^=,|=,:,::,?,->,??,=>,:=:,..,...," , /// typescript
            "++,--,+,-,!,~,^,*,/,%,<<,>>,<,>,<=,>=,==,!=,&,^,|,&&,||,=,*=,/=,%=,+=,-=,<<=,>>=,&=,^=,|=,:,::,?,->,<-,??,=>,:=:,..,", /// Golang
            "**,+,-,~,*,@,/,%,+,-,<<,>>,&,^,|,<,<=,>,>=,!=,==,=,+=,-=,*=,/=,%=,**=,:=,%%,%%=,", /// python
            "++,--,?,!,-,**,*,%,+,<<,,>>,..,..=,<,<=,>,>=,is,as,==,!=,&,^,|,&&,||,??,|>,~>,=,"+
            "**=,*=,/=,%=,+=,-=,<<=,>>=,&=,^=,|=,&&=,||=,"  /// cangjie
        }; /// cangjie

        /// <summary>
        /// Cache for operators_content; repeated strings within a slot, such as ^ in C# or + in
        /// Python, are added once.
        /// </summary>
        private static List<List<string>> operators = new();

        // 顶层没有 modifiers
        private static string[] modifiers_content = {
            "", /// 顶层
            "public,private,protected,internal,partial,static,virtual,abstract,sealed,async,await,unsafe,",  /// Csharp
            "public,private,static,", // c
            "public,private,protected,const,volatile,restrict,mutable,static,register,thread_local,",/// cpp
            "default,public,private,protected,final,abstract,static,synchronized,", /// java
            "public,private,protected,internal,static,virtual,abstract,sealed," , /// javascript
            "public,private,protected,internal,static,virtual,abstract,sealed," , /// typescript
            "public,private,protected,internal,static,virtual,abstract,sealed," , /// Golang
            "public,private,protected,static,async," , /// python
            "public,private,protected,static,abstract,open,sealed,redef,override,", /// cangjie
        }; /// cangjie

        /// <summary>
        /// Cache for modifiers_content; the JavaScript, TypeScript and Go slots share the same
        /// eight words.
        /// </summary>
        private static List<List<string>> modifiers = new();

        /// 数值类型
        static Regex[] number_regex_csharp
        { get; } = new Regex[] {
                // int,short,long,float,double,double,decimal
                new(@"^([\-]|[\+])?[1-9][0-9_]*(u|U)?(l|L|f|F|m|M)?$"),
        // +- int,short,long,float,double,double,decimal
        new(@"^([\-]|[\+])?[1-9][0-9_]*(l|L)?(u|U)?$"),
        // +- int,short,long,float,double,double,decimal
        new(@"^([\-]|[\+])?[0-9]*[.][0-9][0-9_]*(f|F|m|M)?$"),
                // +- int,short,long,float,double,double,decimal
                new(@"^([\-]|[\+])?[0-9]+[.][0-9][0-9_]*(e|E)([\-]|[\+])?[0-9]+(f|F|m|M)?$"),
                // +- int,short,long, hex
                new(@"^([\-]|[\+])?[0](x|X)[0-9a-fA-F_]+(u|U)?(l|L)?$"),
                // +- int,short,long, hex
                new(@"^([\-]|[\+])?[0](x|X)[0-9a-fA-F_]+(l|L)?(u|U)?$"),
                // +- int,short,long, octonary
                new(@"^([\-]|[\+])?[0][0-7_]*(u|U)?(l|L)?$"),
                // +- int,short,long, octonary
                new(@"^([\-]|[\+])?[0][0-7_]*(l|L)?(u|U)?$"),
                // +- int,short,long, binary
                new(@"^([\-]|[\+])?[0](b|B)[0-1_]+(u|U)?(l|L)?$"),
                // +- int,short,long, binary
                new(@"^([\-]|[\+])?[0](b|B)[0-1_]+(l|L)?(u|U)?$"),
                // +- int,short,long, octonary
                new(@"^([\-]|[\+])?[0](o|O)[0-7_]+(u|U)?(l|L)?$"),
                // +- int,short,long, octonary
                new(@"^([\-]|[\+])?[0](o|O)[0-7_]+(l|L)?(u|U)?$"),
            };

        /// <summary>
        /// Returns true at the first pattern in number_regex_csharp that matches the whole string;
        /// each pattern is anchored and allows one leading sign. Accepted forms include "42",
        /// "-12u", "1_000L", "3.14f", "1.25e-3", "0x1F", "0b1010" and "0o17", and also 0 followed
        /// by digits 0 to 7 or underscores, such as "0" or "007". Each base has two patterns so
        /// that the u and l suffixes can come in either order.
        /// </summary>
        public static bool IsNumber(string inputString)
        {
            foreach (Regex rx in number_regex_csharp)
            {
                if (rx.IsMatch(inputString))
                {
                    return true;
                }
            }
            return false;
        }
    }


}
