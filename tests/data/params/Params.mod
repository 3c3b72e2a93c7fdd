MODULE Params
  VAR num cnt := 0;
  PERS num keep := 2;
  CONST num lim := 5;
  VAR intnum intno1;
  VAR intnum intno2;
  PERS intnum intnoP := 0;
  VAR dionum dv := 0;

  PROC main()
    setOut dv, 0;
    Incr cnt;
    ITimer 1, intno1;
    UIMsgBox \Header:="H", "L1" \Buttons:=btnOKCancel \Icon:=iconInfo;
  ENDPROC

  PROC twice(INOUT num c)
    Incr c;
  ENDPROC

  PROC setOut(dionum value, num secs)
    WaitTime secs;
  ENDPROC
ENDMODULE
