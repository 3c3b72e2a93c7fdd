MODULE DataRef
  VAR num cnt := 0;
  VAR intnum intno1;
  VAR intnum intno2;

  PROC main()
    Incr <VAR>;
    ITimer 1, <EXP>;
  ENDPROC
ENDMODULE
