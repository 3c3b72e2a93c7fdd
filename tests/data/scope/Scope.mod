MODULE Scope
  CONST num cst := 1;
  VAR num vr := 2;
  PERS num prs := 3;

  PROC main(num byVal, VAR num byVar, PERS num byPers, INOUT num byInOut)
    byVar := byVal;
  ENDPROC

  FUNC num half(num x)
    RETURN x / 2;
  ENDFUNC
ENDMODULE
