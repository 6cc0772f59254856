// The README's example: one card sale, over TCP (HOST PORT AMOUNT) or serial (SERIALPORT AMOUNT).
using System;
using GalroTec;
using Newtonsoft.Json;

var pos = new GalroTecClass();
ResponseJson result = args.Length == 3
    ? pos.DoTcpTransaction(args[0], int.Parse(args[1]), args[2], posAppType: GalroTecClass.POSAPPTYPE.GARBERO)
    : pos.DoTransaction(args[1], args[0]);
Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
