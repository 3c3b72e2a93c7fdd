MODULE Assign
  CONST num limit := 10;
  VAR num regArr{3} := [1,2,3];
  VAR pos pp;

  PROC main()
    reg1 := reg2 + 1;
    pp := pp;
  ENDPROC
ENDMODULE
